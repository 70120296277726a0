/*
 * Immutable pairing of a camera's raw unsigned value with its display string; both fields are set
 * once in the constructor and never change.
 */
#region

using System.ComponentModel;

#endregion

namespace Valmetra.Photo3DStudio.CameraControl.EDSDK.Wrapper
{
    [ImmutableObject(true)]
    public class CameraValue
    {
        #region Fields

        public readonly uint Value;
        public readonly string StringValue;

        #endregion

        #region Constructors

        public CameraValue(uint value, string stringValue)
        {
            Value = value;
            StringValue = stringValue;
        }

        #endregion
    }
}
