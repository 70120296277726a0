/*
 * States of a camera command, from shooting to its outcome.
 */
namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    public enum CameraCommandStatus
    {
        Shooting,
        DownloadingFrames,
        Success,
        Aborted
    }
}
