/*
 * Camera readiness for video, mapped by the Canon provider from the native recording state.
 */
namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    public enum VideoRecordingStatus
    {
        NotReadyOrNotSupported,
        Ready,
        Recording
    }
}
