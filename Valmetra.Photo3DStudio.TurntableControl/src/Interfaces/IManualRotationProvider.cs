/*
 * Reads and toggles manual rotation mode, and sets the speed by hand in degrees per second.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Interfaces
{
  using System.Threading.Tasks;
  using Common.Interfaces;

  public interface IManualRotationProvider : ITurntableApiComponent, IDeviceApiComponent
  {
    Task<bool> GetManualRotationModeEnabled();

    Task SetManualRotationModeEnabled(bool enabled);

    Task SetSpeedManually(double degreesPerSecond);
  }
}
