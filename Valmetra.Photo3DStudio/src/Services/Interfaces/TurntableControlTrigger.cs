/*
 * Events that move the turntable state machine: connection changes, rotation, cancel and engine
 * lock requests, a command accepted or finished, and photo shooting start and end.
 */
namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public enum TurntableControlTrigger
    {
        Connected,
        Disconnected,
        RequestedRotateAngle,
        RequestedRotateInfinite,
        RequestedStartManualRotate,
        RequestedStopManualRotate,
        RequestedCancellation,
        RequestedSetEngineLocked,
        TurntableCommandAcceptedOrFinished,
        PhotoShootingStarted,
        PhotoShootingFinished,
    }
}
