/*
 * An InvalidOperationException subtype that forwards a message and an optional inner exception;
 * ThrowIfFailed throws it for Failed or Aborted commands.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Exceptions
{
  using System;

  public class TurntableOperationFailedException : InvalidOperationException
  {
    public TurntableOperationFailedException(string message) : base(message)
    {
    }

    public TurntableOperationFailedException(string message, Exception innerException) : base(message, innerException)
    {
    }
  }
}
