/*
 * Reads the current angle in degrees and sets the angle step between CurrentDegreesNotifyReceived
 * notifications, which can also be turned off.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Interfaces
{
  using System.Threading.Tasks;

  using Common;
  using Common.Interfaces;

  public interface IRotationFeedbackProvider : ITurntableApiComponent, IDeviceApiComponent
  {
    event TypedEventHandler<IRotationFeedbackProvider, double> CurrentDegreesNotifyReceived;

    Task<double> GetCurrentDegrees();

    Task SetDegreesPerNotify(double degrees);

    Task DisableNotifications();
  }
}
