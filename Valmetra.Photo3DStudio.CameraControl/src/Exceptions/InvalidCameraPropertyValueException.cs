/*
 * Exception for an unusable camera property value; as a NotSupportedException subclass, catch
 * blocks written for that base type also catch it.
 */
using System;

namespace Valmetra.Photo3DStudio.CameraControl.Exceptions
{
    public class InvalidCameraPropertyValueException : NotSupportedException
    {
        public InvalidCameraPropertyValueException(string message) : base(message)
        {
        }

        public InvalidCameraPropertyValueException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
