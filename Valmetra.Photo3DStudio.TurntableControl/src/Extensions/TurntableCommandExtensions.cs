/*
 * Helpers that read a turntable command's status to tell whether it has finished or succeeded, and
 * that log and throw when a command failed or has not succeeded.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Extensions
{
  using Exceptions;
  using Interfaces;
  using Serilog;

  public static class TurntableCommandExtensions
  {
    public static bool IsFinished(this ITurntableCommand command)
    {
      // Every status past NotRun and Processing counts as finished, so this is true for Success,
      // Canceled, Failed and Aborted.
      return command.Status != TurntableCommandStatus.NotRun && command.Status != TurntableCommandStatus.Processing;
    }

    public static bool IsFinishedSuccessfully(this ITurntableCommand command)
    {
      return command.Status == TurntableCommandStatus.Success;
    }

    public static void ThrowIfFailed(this ITurntableCommand command)
    {
      // Canceled is not treated as a failure here, so a canceled command passes without throwing.
      if (command.Status == TurntableCommandStatus.Failed || command.Status == TurntableCommandStatus.Aborted)
      {
        var ex = new TurntableOperationFailedException($"LANTELIN command {command} was finished with {command.Status} status.");
        Log.Warning(ex, "Turn table command failed");

        throw ex;
      }
    }

    public static void ThrowIfNotFinishedSuccessfully(this ITurntableCommand command)
    {
      // Unlike ThrowIfFailed, this also throws for NotRun, Processing and Canceled.
      if (!command.IsFinishedSuccessfully())
      {
        var ex = new TurntableCommandDataAccessException(
          $"Unable to access command {command} results because it's status is {command.Status}.");

        Log.Error(ex, "Attempted to use non-success command result");
        throw ex;
      }
    }
  }
}
