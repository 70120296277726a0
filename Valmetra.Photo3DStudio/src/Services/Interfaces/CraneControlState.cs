/*
 * States a crane controller passes through, from disconnected, through moving and cancelling, to
 * shooting photos.
 */
namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public enum CraneControlState
    {
        Disconnected,
        Connected,
        Ready,
        StartingMovement,
        Moving,
        WaitingPosition,
        Cancelling,
        WaitingFullCancel,
        ShootingPhotos,
    }
}
