/*
 * Wraps a firmware-reported error text in an exception whose message quotes that text and asks the
 * user to contact technical support.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Exceptions
{
  using System;

  public class FirmwareAssertionFailedException : Exception
  {
    public FirmwareAssertionFailedException(string message) : 
      base($"Firmware reported internal error: \"{message}\"." + Environment.NewLine + 
           "Please, save this message text and contact technical support.")
    {
    }
  }
}
