using Valmetra.Photo3DStudio.Common.Interfaces;

namespace Valmetra.Photo3DStudio.CraneControl.Interfaces
{
    /// <summary>
    /// Provides access to basic information and various operation slots.
    /// </summary>
    public interface ICraneApi : IComponentBasedDeviceApi, IDisposableExtended
    {
        /// <summary>
        /// Contains string describing the approach for connecting to the device.
        /// </summary>
        string ConnectionInfo { get; }
    }
}
