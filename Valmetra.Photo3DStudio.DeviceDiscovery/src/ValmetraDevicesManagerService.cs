/*
 * Finds and keeps one active turntable connection and one active crane connection.
 * StartMonitoringDevices starts two background loops: one listens for UDP announcements on port
 * 4242 and records the sender, and the other searches whenever no turntable or crane API is held.
 * A search walks lazily produced candidate factories and keeps the first API that initializes
 * without ending up disposed. The property setters dispose the previous API, hook the new one's
 * Disposed event so the property clears itself, and raise the change events, so a cleared API is
 * searched for again on the next pass. Both loops and Dispose share one cancellation source.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using NModbus;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Extensions;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Valmetra.Photo3DStudio.CraneControl.Interfaces;
using Valmetra.Photo3DStudio.CraneControl.StandardCrane;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin;
using Valmetra.Photo3DStudio.TurntableControl.Lantelin;
using Valmetra.Photo3DStudio.TurntableControl.RD300;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Interfaces;
using Serilog;

namespace Valmetra.Photo3DStudio.DeviceDiscovery.Services
{
    /// <summary>
    /// Implementation of devices management service.
    /// </summary>
    public sealed class ValmetraDevicesManagerService : IValmetraDevicesManagerService, IDisposable
    {
        #region Fields

        /// <summary>
        /// Cancelled only by Dispose; both background loops check it between steps.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Used as both the send and receive timeout of the RD300 TCP client, 5000 ms.
        /// </summary>
        private readonly TimeSpan _rd300Timeout;
        private readonly int[] _baudRates;

        /// <summary>
        /// The discovery loop reads this field directly and searches only while it is null.
        /// </summary>
        private ITurntableApi _turnTableApi;
        private ICraneApi _craneApi;

        /// <summary>
        /// Set once and never cleared, so StartMonitoringDevices can succeed only once per
        /// instance.
        /// </summary>
        private bool _isMonitoringDevices;

        /// <summary>
        /// Written by the UDP listener loop and read by the turntable candidate list; it holds the
        /// latest announcing sender and is never reset to null.
        /// </summary>
        private IPEndPoint _detectedTurntableEndpoint;

        #endregion

        #region Constructor

        /// <summary>
        /// Primary constructor.
        /// </summary>
        public ValmetraDevicesManagerService()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            _rd300Timeout = TimeSpan.FromMilliseconds(5000);
            // These rates are tried in order for legacy LANTELIN turntables only. Other serial devices
            // use fixed rates.
            _baudRates = new[] { 57600, 9600 };
            // Serves both as the wait before each UDP listener start and as the pause between
            // discovery passes.
            DevicesDiscoveryInterval = TimeSpan.FromMilliseconds(1000);
            // CreateSerialPort turns this into the port WriteTimeout in whole milliseconds.
            SerialPortWriteTimeout = TimeSpan.FromMilliseconds(500);
        }

        #endregion

        #region IValmetraDevicesManagerService implementation

        /// <inheritdoc />
        public event TypedEventHandler<IValmetraDevicesManagerService> TurntableApiChanged;

        /// <inheritdoc />
        public event TypedEventHandler<IValmetraDevicesManagerService> CraneApiChanged;

        /// <inheritdoc  />
        public TimeSpan SerialPortWriteTimeout { get; set; }

        /// <inheritdoc />
        public IPEndPoint RD300EndPoint { get; set; }

        /// <inheritdoc />
        public ITurntableApi TurnTableApi
        {
            get => _turnTableApi;
            private set
            {
                Log.Information("Changing active Turntable API from {Old} to {New}", _turnTableApi, value);
                // The old API is disposed before the new one is stored, so no replaced connection
                // keeps its port or socket open.
                _turnTableApi?.Dispose();
                _turnTableApi = value;
                if (_turnTableApi != null)
                {
                    // When the held API reports Disposed, the property drops to null and raises
                    // the change event, and the discovery loop searches again on its next pass.
                    _turnTableApi.Disposed += sender => { TurnTableApi = null; };
                }
                TurntableApiChanged?.Invoke(this);
            }
        }

        /// <inheritdoc />
        public ICraneApi CraneApi
        {
            get => _craneApi;
            private set
            {
                Log.Information("Changing active crane API from {Old} to {New}", _craneApi, value);
                _craneApi?.Dispose();
                _craneApi = value;
                if (_craneApi != null)
                {
                    _craneApi.Disposed += sender => { CraneApi = null; };
                }
                CraneApiChanged?.Invoke(this);
            }
        }

        /// <inheritdoc />
        public TimeSpan DevicesDiscoveryInterval { get; set; }

        /// <inheritdoc />
        public void Dispose()
        {
            // Cancelling stops both background loops and the pending UDP receive.
            _cancellationTokenSource.Cancel();
            // Cancellation comes first, so the loops stop at their next check instead of
            // installing a fresh API after these disposals.
            _turnTableApi?.Dispose();
            _craneApi?.Dispose();
        }

        /// <inheritdoc />
        public void StartMonitoringDevices()
        {
            if (_isMonitoringDevices)
            {
                // The flag is never reset, so a second call throws even after Dispose.
                throw new InvalidOperationException("Can not scan for devices when monitoring is already enabled");
            }
            _isMonitoringDevices = true;

            //Task for listening UDP announcement packets from WiFi turntable
            Task.Factory.StartNew(async () =>
            {
                // The outer loop rebuilds the listener after any exception, including a failure to
                // bind port 4242, waiting one discovery interval before each attempt.
                while (!_cancellationTokenSource.IsCancellationRequested)
                {
                    try
                    {
                        //We give turntable some time to boot
                        await Task.Delay(DevicesDiscoveryInterval).ConfigureAwait(false);
                        Log.Information("Starting UDP broadcast listener on port 4242");
                        using (var udpClient = new UdpClient(4242) { EnableBroadcast = true })
                        {
                            while (!_cancellationTokenSource.IsCancellationRequested)
                            {
                                // Cancelling the shared token makes this receive throw. The catch
                                // below logs it, and the outer loop condition then ends the task.
                                var receiveResult = await udpClient.ReceiveAsync(_cancellationTokenSource.Token);
                                var announcement = Encoding.ASCII.GetString(receiveResult.Buffer);
                                // The payload is decoded as ASCII and must match exactly; any
                                // other datagram is skipped without changing the stored endpoint.
                                if (announcement != "ValmetraWiFiTurntable")
                                {
                                    continue;
                                }

                                Log.Information("Detected turntable UDP announcement packet on endpoint {0}",
                                                receiveResult.RemoteEndPoint);
                                // Only the address is used later. The WiFi candidate connects to
                                // it on TCP port 4242, whatever port the datagram came from.
                                _detectedTurntableEndpoint = receiveResult.RemoteEndPoint;
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.Warning(exception, "UDP broadcast listener thrown exception, restarting");
                    }
                }

            }, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);
            
            //Start task asynchronously
            Task.Factory.StartNew(async () =>
            {
                while (!_cancellationTokenSource.Token.IsCancellationRequested)
                {
                    // Each kind of device is searched only while nothing is held for it, so a
                    // connected turntable is not probed again while the crane search goes on.
                    if (_turnTableApi == null)
                    {
                        await SearchForTurnTablesAsync().ConfigureAwait(false);
                    }
                    if (_craneApi == null)
                    {
                        await SearchForCranesAsync().ConfigureAwait(false);
                    }
                    // Throwing here ends the loop task as cancelled rather than finishing the
                    // delay.
                    _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                    await Task.Delay(DevicesDiscoveryInterval).ConfigureAwait(false);
                }
            }, _cancellationTokenSource.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default).Unwrap()
                .ContinueWith(task => Dispose());
        }

        /// <inheritdoc />
        public async Task SearchForTurnTablesAsync()
        {
            // Candidates are tried in enumeration order, and later ones are never built once one
            // connects. If none connect, TurnTableApi stays as it was.
            foreach (var apiFactoryMethod in TurnTableApiFactoryMethods)
            {
                if (await TryToConnectAvailableTurnTableAsync(apiFactoryMethod).ConfigureAwait(false))
                {
                    break;
                }
            }
        }

        /// <inheritdoc />
        public async Task SearchForCranesAsync()
        {
            foreach (var apiFactoryMethod in CraneApiFactoryMethods)
            {
                if (await TryToConnectAvailableCraneAsync(apiFactoryMethod).ConfigureAwait(false))
                {
                    break;
                }
            }
        }

        private SerialPort CreateSerialPort(string portName, int baudRate)
        {
            // The port is only configured here; each candidate opens it itself, so a failure to
            // open throws inside the probe's try block.
            return new SerialPort(portName) { WriteTimeout = (int)SerialPortWriteTimeout.TotalMilliseconds, BaudRate = baudRate };
        }

        #endregion Implementation

        #region Private methods

        private async Task<bool> TryToConnectAvailableTurnTableAsync(Func<ITurntableApi> apiFactoryMethod)
        {
            ITurntableApi api = null;
            try
            {
                // Logging is muted while probing, because most ports fail on each pass and would
                // otherwise flood the log.
                using (SerilogExtensions.SuppressLogging())
                {
                    api = apiFactoryMethod();
                    await api.Initialize().ConfigureAwait(false);
                }

                // An API that ends up disposed without throwing counts as a failed probe, and
                // nothing is assigned.
                if (api.IsDisposed)
                {
                    return false;
                }

                // Assigning through the setter disposes any earlier API and raises
                // TurntableApiChanged.
                TurnTableApi = api;
                return true;
            }
            catch (Exception)
            {
                // A failed probe releases the port for the next candidate.
                api?.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Lazy iterator: each candidate is produced only when the search loop asks for it, so the
        /// search stops at the first device that connects. Ports are listed at enumeration time, so
        /// a port plugged in between passes is still picked up on the next pass. The order is WiFi,
        /// LANTELIN serial, legacy LANTELIN at each baud rate, then RD300.
        /// </summary>
        private IEnumerable<Func<ITurntableApi>> TurnTableApiFactoryMethods
        {
            get
            {
                #region WiFi Announce turntable
                if (_detectedTurntableEndpoint != null)
                {
                    // The TCP connect runs when the factory is called, so a refused connection
                    // fails that probe rather than the enumeration.
                    yield return () =>
                    {
                        var tcpClient = new TcpClient();
                        tcpClient.Connect(_detectedTurntableEndpoint.Address, 4242);
                        return new LantelinApi(new LantelinCommandRunner(new LantelinNetworkMessagesTransport(tcpClient)));
                    };
                }

                #endregion

                #region LANTELIN turntable

                // With ports COM1 and COM3, one pass yields up to eight candidates: WiFi, then
                // COM1 and COM3 at 57600, then legacy COM1 and COM3 at 57600, then legacy COM1 and
                // COM3 at 9600, then RD300.
                var availablePortNames = SerialPort.GetPortNames();
                for (int i = 0; i < availablePortNames.Length; i++)
                {
                    // A fresh local on each iteration gives every lambda its own port name instead
                    // of the last one.
                    var portName = availablePortNames[i];
                    yield return () =>
                    {
                        var serialPort = CreateSerialPort(portName, 57600);
                        serialPort.Open();
                        return new LantelinApi(new LantelinCommandRunner(new LantelinSerialMessagesTransport(serialPort)));
                    };
                }

                #endregion

                #region Legacy LANTELIN

                foreach (var baudRate in _baudRates)
                {
                    // The port list is read again for each baud rate, so ports that appear or
                    // vanish during a long pass are taken into account.
                    availablePortNames = SerialPort.GetPortNames();
                    for (int i = 0; i < availablePortNames.Length; i++)
                    {
                        var portName = availablePortNames[i];
                        yield return () =>
                        {
                            var serialPort = CreateSerialPort(portName, baudRate);
                            serialPort.Open();
                            return new LegacyLantelinApi(new LegacyLantelinCommandRunner(new LegacyLantelinSerialMessagesTransport(serialPort)));
                        };
                    }
                }

                #endregion

                #region RD300

                // RD300 is tried only when an endpoint has been set, and it is always the last
                // candidate.
                if (RD300EndPoint != null)
                {
                    yield return () =>
                    {
                        var tcpClient = new TcpClient();
                        // Both timeouts come from _rd300Timeout, so each Modbus request waits at
                        // most 5000 ms per attempt.
                        tcpClient.SendTimeout = (int)_rd300Timeout.TotalMilliseconds;
                        tcpClient.ReceiveTimeout = (int)_rd300Timeout.TotalMilliseconds;
                        tcpClient.Connect(RD300EndPoint);
                        var masterFactory = new ModbusFactory();
                        var master = masterFactory.CreateMaster(tcpClient);
                        // The Modbus transport repeats a failed request up to five times before
                        // the error reaches Initialize.
                        master.Transport.Retries = 5;
                        return
                            new RD300TurntableApi(
                                new ModbusCommandRunner(new ModbusListener(master)));
                    };
                }

                #endregion
            }
        }

        /// <summary>
        /// Follows the same probe rules as the turntable method: logging is muted, a disposed
        /// result counts as failure, and a throwing probe disposes its API.
        /// </summary>
        private async Task<bool> TryToConnectAvailableCraneAsync(Func<ICraneApi> apiFactoryMethod)
        {
            ICraneApi api = null;
            try
            {
                using (SerilogExtensions.SuppressLogging())
                {
                    api = apiFactoryMethod();
                    await api.Initialize().ConfigureAwait(false);
                }

                if (api.IsDisposed)
                {
                    return false;
                }

                // The setter disposes any previous crane API and raises CraneApiChanged.
                CraneApi = api;
                return true;
            }
            catch (Exception)
            {
                // A failed probe releases the port for the next candidate.
                api?.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Yields one candidate per serial port, built lazily so the crane search stops at the
        /// first port that connects.
        /// </summary>
        private IEnumerable<Func<ICraneApi>> CraneApiFactoryMethods
        {
            get
            {
                #region Standard crane

                // Ports are listed when the search enumerates this property, so each pass sees the
                // current set.
                var availablePortNames = SerialPort.GetPortNames();
                for (var i = 0; i < availablePortNames.Length; i++)
                {
                    var portName = availablePortNames[i];
                    yield return () =>
                    {
                        // Standard cranes are probed only at 9600 baud, over the same message
                        // transport as legacy LANTELIN turntables.
                        var serialPort = CreateSerialPort(portName, 9600);
                        serialPort.Open();
                        // The serial port is handed to the transport, and disposing the returned
                        // API on a failed probe is what frees the port for the next candidate.
                        return new StandardCraneApi(new StandardCraneCommandRunner(new LegacyLantelinSerialMessagesTransport(serialPort)));
                    };
                }

                #endregion
            }
        }

        #endregion Private methods
    }
}
