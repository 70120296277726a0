/*
 * Names the events that move a photo-shooting run between stages, such as shutter release, a
 * finished rotation or crane move, camera errors and reconnection, and cancellation or completion.
 */
namespace Valmetra.Photo3DStudio.Core.Models
{
    public enum PhotoShootingTrigger
    {
        InitializationComplete,
        UserConfirmationReported,
        ShutterReleased,
        FrameFinished,
        RotationFinished,
        CraneMoveFinished,
        StartingCancellation,
        CancellationComplete,
        CameraError,
        CameraConnectionRestored,
        RowFinished,
        AllPhotosShot,
        FinishingComplete
    }
}
