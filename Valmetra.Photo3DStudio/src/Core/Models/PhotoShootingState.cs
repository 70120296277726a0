/*
 * Names the stages of a photo-shooting run, from starting through rows, frames, rotation, crane
 * moves and camera reconnects to cancelling and finishing.
 */
namespace Valmetra.Photo3DStudio.Core.Models
{
    public enum PhotoShootingState
    {
        Starting,
        ShootingRow,
        WaitingForUserInput,
        StartingShootingFrame,
        Rotating,
        WaitingFinishShootingFrame,
        RotatingBackAfterError,
        WaitingCameraReconnect,
        MovingCraneArm,
        Cancelling,
        Finishing,
        Finished
    }
}
