/*
 * States and triggers for camera control. The public enum names what the camera is doing, and the
 * internal one names the requests and shooting events that can move it from one state to another.
 */
using Catel.MVVM;
using Valmetra.Photo3DStudio.Common.Extensions;
using Serilog;
using Stateless;

namespace Valmetra.Photo3DStudio.CameraControl.Models
{
    public enum CameraControlState
    {
        Ready,
        LiveView,
        ShootingSinglePhoto,
        RecordingVideo,
        ShootingPhotos,
    }

    internal enum CameraControlTrigger
    {
        RequestedStartLiveView,
        RequestedStopLiveView,
        RequestedShootSinglePhoto,
        RequestedStartRecordingVideo,
        PhotoShootingStarted,
        PhotoShootingFinished,
        FinishedShootSinglePhoto
    }
}
