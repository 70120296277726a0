using System;
using System.Net;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.CraneControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;

namespace Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces
{
    /// <summary>
    /// Main service for handling tasks regarding device discovery.
    /// </summary>
    public interface IValmetraDevicesManagerService
    {
        /// <summary>
        /// Fires when there is a new online TurntableApi.
        /// </summary>
        event TypedEventHandler<IValmetraDevicesManagerService> TurntableApiChanged;

        /// <summary>
        /// Fires when there is a new online CraneApi.
        /// </summary>
        event TypedEventHandler<IValmetraDevicesManagerService> CraneApiChanged;

        /// <summary>
        /// Get or set the endpoint that will be scanned for RD300.
        /// </summary>
        IPEndPoint? RD300EndPoint { get; set; }

        /// <summary>
        /// Get the current online <see cref="ITurntableApi"/>
        /// </summary>
        ITurntableApi? TurnTableApi { get; }

        /// <summary>
        /// Get the current online <see cref="ICraneApi"/>
        /// </summary>
        ICraneApi? CraneApi { get; }

        /// <summary>
        /// Get or set the time to wait between each scan for a device.
        /// </summary>
        TimeSpan DevicesDiscoveryInterval { get; set; }

        #region Public methods

        /// <summary>
        /// Manually start scanning for <see cref="ITurntableApi"/>
        /// </summary>
        Task SearchForTurnTablesAsync();

        /// <summary>
        /// Manually start scanning for <see cref="ICraneApi"/>
        /// </summary>
        Task SearchForCranesAsync();

        /// <summary>
        /// Start monitoring all devices for any connection problems. This will trigger
        /// a search for new devices and request a reconnect or configuration when we lose connection to our devices.
        /// </summary>
        void StartMonitoringDevices();

        #endregion
    }
}
