/*
 * Describes a non-raw image format by its file extension, written without a leading dot. There are
 * three shared instances, and the public constructor allows other formats.
 */
namespace Valmetra.Photo3DStudio.CameraControl.Models
{
    public class GeneralImageFormat : IImageFormat
    {
        public GeneralImageFormat(string extension)
        {
            Extension = extension;
        }

        public string Extension { get; }

        public static readonly GeneralImageFormat Jpeg = new GeneralImageFormat("jpg");
        public static readonly GeneralImageFormat WebP = new GeneralImageFormat("webp");
        public static readonly GeneralImageFormat Tiff = new GeneralImageFormat("tiff");
    }
}
