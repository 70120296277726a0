/*
 * Exposes shutter speed, aperture and ISO as three parallel groups, each with a change event, a
 * list of available values, a setter and a getter. All of them use ICameraPropertyValue, so a
 * value is identified to callers only by its name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Common;
using Valmetra.Photo3DStudio.Common.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    /// <summary>
    /// For camera models: DSLM/DSLR
    /// </summary>
    public interface IBasicPhotoShootingSettingsProvider : ICameraApiComponent
    {
        /// <summary>
        /// One change event per setting, each carrying the new value.
        /// </summary>
        event TypedEventHandler<IBasicPhotoShootingSettingsProvider, ICameraPropertyValue> ShutterSpeedChanged;
        event TypedEventHandler<IBasicPhotoShootingSettingsProvider, ICameraPropertyValue> ApertureChanged;
        event TypedEventHandler<IBasicPhotoShootingSettingsProvider, ICameraPropertyValue> IsoChanged;

        /// <summary>
        /// The available lists have the same value type that the setters take and the getters
        /// return.
        /// </summary>
        IEnumerable<ICameraPropertyValue> AvailableShutterSpeedValues { get; }
        IEnumerable<ICameraPropertyValue> AvailableApertureValues { get; }
        IEnumerable<ICameraPropertyValue> AvailableIsoValues { get; }

        Task SetShutterSpeed(ICameraPropertyValue shutterSpeed);
        Task SetAperture(ICameraPropertyValue aperture);
        Task SetIso(ICameraPropertyValue iso);

        Task<ICameraPropertyValue> GetShutterSpeed();
        Task<ICameraPropertyValue> GetAperture();
        Task<ICameraPropertyValue> GetIso();
    }
}
