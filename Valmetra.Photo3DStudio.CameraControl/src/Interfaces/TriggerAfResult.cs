/*
 * Outcome of an autofocus trigger; the Canon provider returns CannotFocus for the camera's
 * focus-failure error.
 */
namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    public enum TriggerAfResult
    {
        Success,
        CannotFocus
    }
}
