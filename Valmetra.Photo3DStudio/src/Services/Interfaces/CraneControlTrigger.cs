/*
 * Events that can change the crane's control state: connection changes, position reports, move and
 * cancel requests, movement progress, and photo shooting start and end.
 */
namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public enum CraneControlTrigger
    {
        Connected,
        Disconnected,
        PositionReceived,
        RequestedMoveToAngle,
        RequestedManualMove,
        RequestedCancellation,
        MovementStarted,
        MovementFinished,
        CancellationSent,
        PhotoShootingStarted,
        PhotoShootingFinished,
    }
}
