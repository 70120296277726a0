/*
 * Exposes a crane as a device API built on one command runner, which the info provider and the
 * movement provider share. During initialization, a legacy serial transport gets first-byte
 * filtering switched on before listening starts. "#i" is then sent directly and the filtering task
 * is awaited. Next, crane info is fetched and cached, and only after that are the two components
 * registered. Disposal is linked both ways: disposing the API disposes the runner, and the
 * runner's Disposed event disposes the API.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.CraneControl.Interfaces;
using Valmetra.Photo3DStudio.CraneControl.StandardCrane.Commands;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin;
using Serilog;

namespace Valmetra.Photo3DStudio.CraneControl.StandardCrane
{
    public class StandardCraneApi : ComponentBasedDeviceApiBase, ICraneApi
    {
        private readonly StandardCraneInfoProvider _standardCraneInfoProvider;
        private readonly StandardCraneMovementProvider _standardCraneMovementProvider;

        public StandardCraneApi(StandardCraneCommandRunner commandRunner)
        {
            CommandRunner = commandRunner;
            // Lets a transport or runner disposal tear down the API as well.
            CommandRunner.Disposed += OnCommandRunnerDisposed;

            _standardCraneInfoProvider = new StandardCraneInfoProvider(commandRunner);
            // Receives the info provider so that range checks and angle conversions use its cached
            // limits.
            _standardCraneMovementProvider =
                new StandardCraneMovementProvider(commandRunner, _standardCraneInfoProvider);
        }

        public string ConnectionInfo
        {
            get
            {
                // If the transport lookup throws for any reason, the property returns "Unknown
                // connection" instead.
                try
                {
                    return CommandRunner.Transport.ConnectionInfo;
                }
                catch (Exception)
                {
                    return "Unknown connection";
                }
            }
        }

        private StandardCraneCommandRunner CommandRunner { get; set; }

        protected override async Task OnInitializing()
        {
            LegacyLantelinSerialMessagesTransport? transport = null;

            if (CommandRunner.Transport is LegacyLantelinSerialMessagesTransport legacyLantelinSerialMessagesTransport)
                transport = legacyLantelinSerialMessagesTransport;

            if (transport != null)
            {
                // Has to be set before StartListening so the filter applies to the very first
                // bytes received.
                transport.ShouldFilterOutFirstBytes = true;
            }

            CommandRunner.Transport.StartListening();

            if (transport != null)
            {
                // Sent directly on the transport, not through the runner, so it is never added to
                // the pending command list.
                transport.SendCommand("#i");
                await transport.FilterOutFirstBytesTaskCompletionSource.Task.ConfigureAwait(false);
            }

            var components = new List<ITurntableApiComponent>
            {
                _standardCraneInfoProvider,
                _standardCraneMovementProvider
            };

            // Fills the info cache before components are initialized; if it throws,
            // InitializeComponents is never reached.
            await _standardCraneInfoProvider.GetCraneInfo().ConfigureAwait(false);

            InitializeComponents(components);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The runner's Dispose raises Disposed, which calls back into this API's Dispose;
                // the runner's IsDisposed flag stops that from looping.
                CommandRunner?.Dispose();
            }
        }

        private void OnCommandRunnerDisposed(IDisposableExtended sender)
        {
            Dispose();
        }
    }
}
