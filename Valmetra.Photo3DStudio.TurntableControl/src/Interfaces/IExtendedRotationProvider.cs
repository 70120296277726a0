/*
 * Sets the initial rotation speed in degrees per second, and asks whether the table is rotating or
 * whether cancellation was requested.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Interfaces
{
  using System.Threading.Tasks;
  using Common.Interfaces;

  public interface IExtendedRotationProvider : ITurntableApiComponent, IDeviceApiComponent
  {
    Task SetInitialSpeed(double degreesPerSecond);
    
    Task<bool> GetIsRotating();

    Task<bool> GetIsCancellationRequested();
  }
}
