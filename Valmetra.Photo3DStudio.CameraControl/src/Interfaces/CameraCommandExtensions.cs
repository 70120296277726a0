/*
 * Treats a shoot-photos command as finished once its status is Success or Aborted; any other
 * status counts as still running.
 */
namespace Valmetra.Photo3DStudio.CameraControl.Interfaces
{
    public static class CameraCommandExtensions
    {
        public static bool IsFinished(this IShootPhotosCommand command)
        {
            return command.Status == ShootPhotosCommandStatus.Success ||
                   command.Status == ShootPhotosCommandStatus.Aborted;
        }
    }
}
