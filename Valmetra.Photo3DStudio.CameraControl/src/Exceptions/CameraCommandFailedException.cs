/*
 * Exception raised when a camera command fails; deriving from InvalidOperationException lets
 * existing handlers of that base type catch it.
 */
using System;

namespace Valmetra.Photo3DStudio.CameraControl.Exceptions
{
    public class CameraCommandFailedException : InvalidOperationException
    {
        public CameraCommandFailedException(string message) : base(message)
        {
        }
        
        public CameraCommandFailedException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
