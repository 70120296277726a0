/*
 * A device API component with one asynchronous setter for acceleration, in degrees per second
 * squared.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Interfaces
{
  using System.Threading.Tasks;
  using Common.Interfaces;

  public interface IAccelerationControlProvider : ITurntableApiComponent, IDeviceApiComponent
  {
    Task SetAcceleration(double degreesPerSecondSquared);
  }
}
