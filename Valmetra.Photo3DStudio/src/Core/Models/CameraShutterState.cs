/*
 * Two shutter states: waiting for the camera to reconnect, or ready to release the shutter.
 */
namespace Valmetra.Photo3DStudio.Core.Models
{
    public enum CameraShutterState
    {
        WaitingForReconnect,
        Ready,
    }
}
