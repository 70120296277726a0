/*
 * A selectable format value that also carries an image count.
 */
namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    public interface ICameraImageSetFormat : ICameraPropertyValue
    {
        int ImagesCount { get; }
    }
}
