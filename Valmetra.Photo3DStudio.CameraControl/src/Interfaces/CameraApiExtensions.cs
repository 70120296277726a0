/*
 * Builds a camera label for display. When at most one camera is registered the label is the bare
 * name; otherwise the ordering id is appended, for example "Cam (2)".
 */
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    public static class CameraApiExtensions
    {
        public static string NameWithOrdering(this ICameraApi camera, ICameraManagerService cameraManagerService, ICameraOrderingService orderingService)
        {
            if (cameraManagerService.Cameras.Count <= 1)
                return camera.CameraName;

            return $"{camera.CameraName} ({orderingService.GetOrderingId(camera)})";
        }
    }
}
