/*
 * Three cases for a shutter release: the camera should not be used, no camera is present, or it is
 * ready.
 */
namespace Valmetra.Photo3DStudio.Core.Models
{
    public enum ReleaseShutterSituation
    {
        ShouldNotUseCamera,
        NoCamera,
        Ready
    }
}
