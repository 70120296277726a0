/*
 * Stages of a video command, from recording through download to success or abort.
 */
namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    public enum RecordVideoCommandStatus
    {
        Recording,
        Downloading,
        Success,
        Aborted
    }
}
