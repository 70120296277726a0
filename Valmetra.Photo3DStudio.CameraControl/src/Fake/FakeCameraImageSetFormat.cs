/*
 * Holds a format name and the number of images one shot in that format yields. ShootPhotosCommand
 * compares its collected image count against ImagesCount.
 */
using Valmetra.Photo3DStudio.CameraControl.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.Fake
{
    public class FakeCameraImageSetFormat : ICameraImageSetFormat
    {
        public FakeCameraImageSetFormat(string formatName, int imagesCount)
        {
            ValueName = formatName;
            ImagesCount = imagesCount;
        }

        public int ImagesCount { get; }
        public string ValueName { get; }
    }
}
