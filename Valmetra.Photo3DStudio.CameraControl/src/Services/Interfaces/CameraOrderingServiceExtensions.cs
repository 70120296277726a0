/*
 * Convenience overload that looks up a camera's ordering id through its CameraApi, so callers
 * holding a CameraController need not unwrap it.
 */
using Valmetra.Photo3DStudio.CameraControl.Models;

namespace Valmetra.Photo3DStudio.CameraControl.Services.Interfaces
{
    public static class CameraOrderingServiceExtensions
    {
        public static int GetOrderingId(this ICameraOrderingService service, CameraController camera)
        {
            return service.GetOrderingId(camera.CameraApi);
        }
    }
}
