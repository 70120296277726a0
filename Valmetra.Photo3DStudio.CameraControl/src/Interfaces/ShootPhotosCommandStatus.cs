/*
 * Stages of a photo command, from shooting through frame download to success or abort.
 */
namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    public enum ShootPhotosCommandStatus
    {
        Shooting,
        DownloadingFrames,
        Success,
        Aborted
    }
}
