/*
 * Simulates device discovery by creating fake turntable and crane APIs after a delay instead of
 * scanning for real hardware. Each search waits DevicesDiscoveryInterval, initializes a new fake
 * API and assigns it through a property setter. That setter disposes the previous API, watches the
 * new one for disposal and raises the matching changed event. StartMonitoringDevices runs a
 * background loop that searches again for any empty slot until the shared cancellation source is
 * cancelled, after which the service disposes itself.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.CraneControl.Interfaces;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Serilog;

namespace Valmetra.Photo3DStudio.DeviceDiscovery.Services
{
    public sealed class ValmetraFakeDevicesManagerService : IValmetraDevicesManagerService, IDisposable
    {
        #region Fields

        private readonly CancellationTokenSource _cancellationTokenSource;
        private ITurntableApi _turnTableApi;
        private ICraneApi _craneApi;
        private bool _isMonitoringDevices;

        #endregion

        #region Events

        /// <inheritdoc />
        public event TypedEventHandler<IValmetraDevicesManagerService> TurntableApiChanged;

        /// <inheritdoc />
        public event TypedEventHandler<IValmetraDevicesManagerService> CraneApiChanged;

        #endregion

        #region Properties

        /// <inheritdoc />
        public System.Net.IPEndPoint? RD300EndPoint { get; set; }

        /// <inheritdoc />
        public ITurntableApi TurnTableApi
        {
            get => _turnTableApi;
            // Disposes the outgoing API before storing the new one, so at most one turntable API
            // held here is live at a time.
            private set
            {
                Log.Information("Changing active Turntable API from {Old} to {New}", _turnTableApi, value);
                _turnTableApi?.Dispose();
                _turnTableApi = value;

                if (_turnTableApi != null)
                {
                    // If this API is disposed from anywhere, the slot goes back to null through
                    // this setter, and the monitoring loop will search for a replacement on a
                    // later pass.
                    _turnTableApi.Disposed += sender => TurnTableApi = null;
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
                    // Same disposal-to-null handling as the turntable slot, so a disposed crane
                    // API leaves the slot empty for the monitoring loop to refill.
                    _craneApi.Disposed += sender => CraneApi = null;
                }

                CraneApiChanged?.Invoke(this);
            }
        }

        /// <inheritdoc />
        public TimeSpan DevicesDiscoveryInterval { get; set; }

        #endregion

        public ValmetraFakeDevicesManagerService()
        {
            _cancellationTokenSource = new CancellationTokenSource();
            // With this default of 1000 ms, each fake search takes about one second before its API
            // appears.
            DevicesDiscoveryInterval = TimeSpan.FromMilliseconds(1000);
        }

        #region IDisposable Support

        /// <inheritdoc />
        public void Dispose()
        {
            // Cancelling ends the monitoring loop at its next token check, and the current APIs
            // are then disposed.
            _cancellationTokenSource.Cancel();
            _turnTableApi?.Dispose();
            _craneApi?.Dispose();
        }

        #endregion

        #region Public Methods

        /// <inheritdoc />
        public void StartMonitoringDevices()
        {
            // One monitoring loop per instance; the flag is never cleared, so any later call
            // throws.
            if (_isMonitoringDevices)
            {
                throw new InvalidOperationException(
                    "Can not scan for devices when monitoring is already enabled");
            }

            _isMonitoringDevices = true;

            // Continue to search for devices while there is no connection.
            Task.Factory.StartNew(async () =>
                    {
                        // Each pass awaits a search only for the slots that are currently empty.
                        while (!_cancellationTokenSource.Token.IsCancellationRequested)
                        {
                            if (_turnTableApi == null)
                                await SearchForTurnTablesAsync().ConfigureAwait(false);
                            if (_craneApi == null) await SearchForCranesAsync().ConfigureAwait(false);
                            // Throwing ends the task as cancelled; the ContinueWith attached below
                            // then calls Dispose however the task ended.
                            _cancellationTokenSource.Token.ThrowIfCancellationRequested();
                        }
                    },
                    _cancellationTokenSource.Token,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default).Unwrap().
                ContinueWith(task => Dispose());
        }

        /// <inheritdoc />
        public async Task SearchForTurnTablesAsync()
        {
            // Simulate some discovery time
            await Task.Delay(DevicesDiscoveryInterval).ConfigureAwait(false);
            // Example: with the default interval, a monitoring pass that starts with both slots
            // empty gets the turntable after about one second and the crane after about two,
            // because the two searches are awaited one after the other.
            var api = new TurntableControl.FakeImplementation.FakeTurntableApi();
            await api.Initialize().ConfigureAwait(false);
            // Assigning through the property disposes any earlier API and raises
            // TurntableApiChanged.
            TurnTableApi = api;
        }

        /// <inheritdoc />
        public async Task SearchForCranesAsync()
        {
            // Simulate some discovery time
            await Task.Delay(DevicesDiscoveryInterval).ConfigureAwait(false);
            var api = new CraneControl.FakeImplementation.FakeCraneApi();
            await api.Initialize().ConfigureAwait(false);
            CraneApi = api;
        }

        #endregion
    }
}
