/*
 * Holds the raw uint code and its display name for the Canon aperture, ISO and shutter-speed value
 * types. Both are fixed in the constructor.
 */
using Valmetra.Photo3DStudio.CameraControl.Interfaces;

namespace Valmetra.Photo3DStudio.CameraControl.Canon
{
    internal abstract class CanonCameraPropertyValueBase : ICameraPropertyValue
    {
        protected CanonCameraPropertyValueBase(uint value, string valueName)
        {
            Value = value;
            ValueName = valueName;
        }

        public uint Value { get; }

        public string ValueName { get; }
    }
}
