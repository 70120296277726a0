/*
 * Disposes every camera in the manager's cache. Items are copied to an array first because the
 * cache can change during the loop; CameraManagerService, for example, removes each controller in
 * its Disposed handler.
 */
using System.Linq;
using Valmetra.Photo3DStudio.Common.Interfaces;
using Serilog;

namespace Valmetra.Photo3DStudio.CameraControl.Services.Interfaces
{
    public static class CameraManagerExtensions
    {
        public static void DisposeAllCameras(this ICameraManagerService cameraManagerService)
        {
            var cameras = cameraManagerService.Cameras.Items.ToArray();
            Log.Information("Disposing {Count} cameras", cameras.Length);
            foreach (var camera in cameras)
            {
                camera.DisposeLogErrors();
            }
        }
    }
}
