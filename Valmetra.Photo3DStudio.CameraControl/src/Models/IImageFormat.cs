/*
 * An image format described only by its file extension.
 */
namespace Valmetra.Photo3DStudio.CameraControl.Models
{
    public interface IImageFormat
    {
        string Extension { get; }
    }
}
