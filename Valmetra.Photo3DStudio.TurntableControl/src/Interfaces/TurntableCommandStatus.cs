/*
 * Command lifecycle states; IsFinished treats every value after Processing as finished.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Interfaces
{
  public enum TurntableCommandStatus
  {
    NotRun,

    Processing,

    Success,

    Canceled,
    
    Failed,

    Aborted
  }
}
