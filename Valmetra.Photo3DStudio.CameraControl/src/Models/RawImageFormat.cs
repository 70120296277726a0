/*
 * Describes a raw image format by its extension, written without a dot. The constructor is
 * private, so only the four instances declared in this class exist and they can be compared by
 * reference.
 */
namespace Valmetra.Photo3DStudio.CameraControl.Models
{
    public class RawImageFormat : IImageFormat
    {
        private RawImageFormat(string extension)
        {
            Extension = extension;
        }

        public string Extension { get; }

        public static readonly RawImageFormat CanonCRW = new RawImageFormat("crw");
        public static readonly RawImageFormat CanonCR2 = new RawImageFormat("cr2");
        public static readonly RawImageFormat CanonCR3 = new RawImageFormat("cr3");
        public static readonly RawImageFormat Nikon = new RawImageFormat("nef");
    }
}
