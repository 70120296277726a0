/*
 * Exposes an RD-300 turntable as a component-based device API built on one ModbusCommandRunner,
 * which is shared by its rotation, extended rotation, version and laser providers. Initialization
 * registers those providers, waits for a first register update and stops any rotation already in
 * progress. Its lifetime is tied to the runner: disposing the API disposes the runner, and the
 * runner's Disposed event disposes the API.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using NModbus.IO;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Interfaces;
using Serilog;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300
{
    public class RD300TurntableApi : ComponentBasedDeviceApiBase, ITurntableApi
    {
        private readonly ModbusRotationProvider _rotationProvider;
        private readonly ModbusExtendedRotationProvider _extendedRotationProvider;
        private readonly ModbusVersionInfoProvider _versionInfoProvider;
        private readonly ModbusLaserControlProvider _laserControlProvider;

        public RD300TurntableApi(ModbusCommandRunner commandRunner)
        {
            CommandRunner = commandRunner ?? throw new ArgumentNullException(nameof(commandRunner));

            CommandRunner.Disposed += OnCommandRunnerDisposed;

            _rotationProvider = new ModbusRotationProvider(commandRunner);
            // The extended provider receives this same rotation provider instance rather than
            // creating its own.
            _extendedRotationProvider = new ModbusExtendedRotationProvider(commandRunner, _rotationProvider);
            _versionInfoProvider = new ModbusVersionInfoProvider(commandRunner);
            _laserControlProvider = new ModbusLaserControlProvider(commandRunner);
        }

        public ModbusCommandRunner CommandRunner { get; }

        public string ConnectionInfo
        {
            get
            {
                try
                {
                    // Reads the private _tcpClient field of NModbus's TcpClientAdapter by
                    // reflection to get the remote endpoint; a non-TCP transport, a renamed field
                    // or a non-IP endpoint ends in the catch below.
                    var stream = (TcpClientAdapter)CommandRunner.ModbusListener.ModbusMaster.Transport.StreamResource;
                    var field = typeof(TcpClientAdapter).GetField("_tcpClient", BindingFlags.NonPublic |
                        BindingFlags.Instance);
                    var tcpClient = (TcpClient)field.GetValue(stream);

                    var endpoint = (IPEndPoint)(tcpClient.Client.RemoteEndPoint);

                    return $"{endpoint.Address}:{endpoint.Port}";
                }
                catch (Exception e)
                {
                    // Any failure is only logged, so callers get a fixed text instead of an
                    // exception.
                    Log.Warning(e, "Could not access connection info for RD-300");
                    return "Unknown connection";
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CommandRunner?.Dispose();
            }
        }

        protected override async Task OnInitializing()
        {
            // Components are registered first so that GetComponent below can find the rotation
            // provider.
            InitializeComponents(_rotationProvider, _extendedRotationProvider, _versionInfoProvider, _laserControlProvider);

            // Wait for at least one update.
            await CommandRunner.ModbusListener.WaitNextRegistersUpdateAsync().ConfigureAwait(false);

            // Since this is a newly created object - the commands will not be cancelled if
            // it is already rotating. So cancel rotation if it is performing one.
            if (CommandRunner.IsRotatingRegister.IsTrue)
            {
                // CancelRotation is awaited, so initialization does not finish until the cancel
                // command has finished.
                await GetComponent<IRotationProvider>().CancelRotation().ConfigureAwait(false);
            }
        }

        private void OnCommandRunnerDisposed(IDisposableExtended disposableExtended) => Dispose();
    }
}
