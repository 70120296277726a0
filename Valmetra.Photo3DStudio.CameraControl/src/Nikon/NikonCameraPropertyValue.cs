/*
 * Immutable camera setting value that pairs its position in the camera's enum, which is sent back
 * when the setting is applied, with its display name.
 */
using Valmetra.Photo3DStudio.CameraControl.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.Nikon
{
    public class NikonCameraPropertyValue : ICameraPropertyValue
    {
        public NikonCameraPropertyValue(int enumIndex, string valueName)
        {
            EnumIndex = enumIndex;
            ValueName = valueName;
        }

        public int EnumIndex { get; }

        public string ValueName { get; }

        public override string ToString()
        {
            return $"Nikon {ValueName}";
        }
    }
}
