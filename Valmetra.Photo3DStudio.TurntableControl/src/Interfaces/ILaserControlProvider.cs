/*
 * Reads and sets the enabled state of two lasers, each addressed separately as first or second.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Interfaces
{
  using System.Threading.Tasks;
  using Common.Interfaces;

  public interface ILaserControlProvider : ITurntableApiComponent, IDeviceApiComponent
  {
    Task<bool> IsFirstLaserEnabled();

    Task<bool> IsSecondLaserEnabled();

    Task SetFirstLaserEnabled(bool enabled);

    Task SetSecondLaserEnabled(bool enabled);
  }
}
