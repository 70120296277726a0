/*
 * Immutable description of one compression-level entry: its position in the camera's enum, its
 * display name, and how many images one shot produces with it.
 */
using Valmetra.Photo3DStudio.CameraControl.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.Nikon
{
    public class NikonCameraImageSetFormat : ICameraImageSetFormat
    {
        public NikonCameraImageSetFormat(int enumIndex, string valueName ,int imagesCount)
        {
            EnumIndex = enumIndex;
            ValueName = valueName;
            ImagesCount = imagesCount;
        }
        public int EnumIndex { get; }

        public int ImagesCount { get; }

        public string ValueName { get; }

        public override string ToString()
        {
            return $"Nikon {ValueName}";
        }
    }
}
