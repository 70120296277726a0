/*
 * An InvalidOperationException subtype that ThrowIfNotFinishedSuccessfully throws when a command's
 * results are read before it succeeds.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Exceptions
{
  using System;

  public class TurntableCommandDataAccessException : InvalidOperationException
  {
    public TurntableCommandDataAccessException(string message) : base(message)
    {
    }
  }
}
