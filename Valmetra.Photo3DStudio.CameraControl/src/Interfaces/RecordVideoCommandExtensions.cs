/*
 * Treats a video command as finished once its status is Success or Aborted; Recording counts as
 * still running.
 */
namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    public static class RecordVideoCommandExtensions
    {
        public static bool IsFinished(this IRecordVideoCommand command)
        {
            return command.Status == RecordVideoCommandStatus.Success ||
                   command.Status == RecordVideoCommandStatus.Aborted;
        }
    }
}
