/*
 * A camera setting value, known to callers only by its name.
 */
namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    public interface ICameraPropertyValue
    {
        string ValueName { get; }
    }
}
