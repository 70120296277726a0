using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin.Commands;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin
{
    /// <summary>
    /// The API providing commands to control the turntable compatible with LANTELIN software.
    /// </summary>
    public sealed class LegacyLantelinApi : ComponentBasedDeviceApiBase, ITurntableApi
    {
        readonly LegacyLantelinRotationProvider _rotationProvider;
        readonly LegacyLantelinRotationFeedbackProvider _rotationFeedbackProvider;
        readonly LegacyLantelinVersionInfoProvider _versionInfoProvider;
        readonly LegacyLantelinEngineLockControlProvider _engineLockControlProvider;
        readonly LegacyLantelinAccelerationControlProvider _accelerationControlProvider;

        /// <summary>
        /// Creates an instance with provided command runner.
        /// </summary>
        /// 
        /// After calling, the provided <paramref name="commandRunner"/> is owned completely by
        /// the created instance, so the caller should not use it in any way anymore.
        /// <para/>
        /// Upon disposal of created instance, the <paramref name="commandRunner"/>
        /// is also disposed.
        /// 
        /// <param name="commandRunner">
        /// The command runner providing means of sending commands to the turntable.</param>
        public LegacyLantelinApi(LegacyLantelinCommandRunner commandRunner)
        {
            // The runner and the API dispose each other through events; the IsDisposed checks in
            // both stop the cycle after one round.
            CommandRunner = commandRunner;
            CommandRunner.Disposed += OnCommandRunnerDisposed;
            _versionInfoProvider = new LegacyLantelinVersionInfoProvider(commandRunner);
            _engineLockControlProvider = new LegacyLantelinEngineLockControlProvider(commandRunner);
            _rotationProvider = new LegacyLantelinRotationProvider(
                commandRunner,
                _engineLockControlProvider,
                _versionInfoProvider);
            _rotationFeedbackProvider = new LegacyLantelinRotationFeedbackProvider(commandRunner, _rotationProvider);
            // All providers share the same runner, and rotation-dependent providers share the same
            // rotation provider so conversions use one detected configuration.
            _accelerationControlProvider = new LegacyLantelinAccelerationControlProvider(commandRunner, _rotationProvider);
        }

        /// <summary>
        /// Gets the command runner used in this API.
        /// </summary>
        public LegacyLantelinCommandRunner CommandRunner { get; }

        /// <inheritdoc/>
        public string ConnectionInfo
        {
            get
            {
                try
                {
                    // The transport may throw, for example after disposal; the property then falls
                    // back to a placeholder instead of failing.
                    return CommandRunner.Transport.ConnectionInfo;
                }
                catch (Exception)
                {
                    return "Unknown connection";
                }
            }
        }

        /// <inheritdoc/>
        protected override async Task OnInitializing()
        {
            // Listening must start before any command is sent, otherwise replies would be missed
            // and the awaited commands would never finish.
            CommandRunner.Transport.StartListening();

            // Arduino is only detected from the status reply format, so the handler is attached
            // before the first command is sent.
            CommandRunner.ArduinoDetected += _ => _rotationProvider.ShouldUseHalfStepsPerRound = false;

            // A one-step move forward and back leaves the table at its original position while
            // exchanging the first replies, which can trigger Arduino detection.
            await _rotationProvider.RotateSteps(1).ConfigureAwait(false);
            await _rotationProvider.RotateSteps(-1).ConfigureAwait(false);

            // Leaves the motor unlocked after the test moves.
            await _engineLockControlProvider.SetEngineEnabled(false).ConfigureAwait(false);

            var components = new List<ITurntableApiComponent> { _rotationProvider, _accelerationControlProvider, _engineLockControlProvider, _versionInfoProvider };

            // turntable version is lost upon engine reinitialization, need to redetect it
            await _versionInfoProvider.GetVersionInfo().ConfigureAwait(false);

            // Feedback support is probed with a real query; only devices that answer it get the
            // feedback component registered.
            try
            {
                await _rotationFeedbackProvider.GetCurrentDegrees().ConfigureAwait(false);
                components.Add(_rotationFeedbackProvider);
            }
            catch (TurntableOperationFailedException)
            {
                // Not all implementations support feedback provider
            }

            // The feedback component is registered only when the probe above succeeded.
            InitializeComponents(components);
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CommandRunner?.Dispose();
            }
        }

        void OnCommandRunnerDisposed(IDisposableExtended sender)
        {
            Dispose();
        }
    }
}
