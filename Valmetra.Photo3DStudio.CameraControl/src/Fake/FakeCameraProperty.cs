/*
 * Wraps a plain display string as a camera property value, with no raw code attached.
 */
using Valmetra.Photo3DStudio.CameraControl.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.Fake
{
    public class FakeCameraProperty : ICameraPropertyValue
    {
        public FakeCameraProperty(string value)
        {
            ValueName = value;
        }

        public string ValueName { get; }
    }
}
