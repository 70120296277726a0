/*
 * Builds an anonymous object holding the camera's device name, native pointer as a decimal string,
 * and port name, suitable for logging.
 */
namespace Valmetra.Photo3DStudio.CameraControl.Canon
{
    using EDSDK.Wrapper;

    public static class CanonCameraLowLevelApiExtensions
    {
        public static object GetLogInfoObject(this CanonCameraLowLevelApi camera)
        {
            return new
            {
                Name = camera.DeviceName,
                Ptr = camera.CameraPtr.ToInt64().ToString(),
                camera.PortName
            };
        }
    }
}
