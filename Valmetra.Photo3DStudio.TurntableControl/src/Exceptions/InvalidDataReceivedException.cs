/*
 * An InvalidOperationException subtype that only forwards a message, and optionally an inner
 * exception, to its base.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Exceptions
{
  using System;

  public class InvalidDataReceivedException : InvalidOperationException
  {
    public InvalidDataReceivedException(string message) : base(message)
    {
    }

    public InvalidDataReceivedException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
