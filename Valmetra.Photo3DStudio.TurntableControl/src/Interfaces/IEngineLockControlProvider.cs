/*
 * A device API component with one asynchronous call that enables or disables the engine.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Interfaces
{
  using System.Threading.Tasks;
  using Common.Interfaces;

  public interface IEngineLockControlProvider : ITurntableApiComponent, IDeviceApiComponent
  {
    Task SetEngineEnabled(bool enabled);
  }
}
