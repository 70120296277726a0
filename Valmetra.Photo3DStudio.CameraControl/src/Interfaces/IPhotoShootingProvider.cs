using System.Collections.Generic;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.CameraControl.Models;
using Valmetra.Photo3DStudio.Common;

namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    /// <summary>
    /// For camera models: DSLM/DSLR
    /// </summary>
    public interface IPhotoShootingProvider : ICameraApiComponent, System.IDisposable
    {
        /// <summary>
        /// Raised when the camera reports a change of image quality, including a change made on the
        /// camera itself.
        /// </summary>
        event TypedEventHandler<IPhotoShootingProvider, ICameraImageSetFormat>? ImageSetFormatChanged;

        IEnumerable<ICameraImageSetFormat> AvailableImageSetFormats { get; }

        /// <summary>
        /// Shoots and waits for every frame to download, returning the complete set.
        /// </summary>
        Task<CameraImageSet> ShootPhotos();
        /// <summary>
        /// Returns as soon as capture is started; the caller waits on the command and disposes it.
        /// </summary>
        Task<IShootPhotosCommand> BeginShootPhotos();

        /// <summary>
        /// Trigger the camera to focus in such a way as if the shutter button has been pressed (but not taking a photo)
        /// </summary>
        Task<TriggerAfResult> TriggerAf();

        Task SetImageSetFormat(ICameraImageSetFormat format);

        Task<ICameraImageSetFormat> GetImageSetFormat();

        /// <summary>
        /// Must be set before shooting, because each shot writes it to the camera.
        /// </summary>
        CameraSaveMedia SaveMedia { get; set; }
    }
}
