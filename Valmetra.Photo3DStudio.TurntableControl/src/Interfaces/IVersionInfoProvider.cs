/*
 * A device API component that returns the firmware version, model and feature data together as one
 * TurntableVersionInfo.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Interfaces
{
  using System.Threading.Tasks;
  using Common.Interfaces;

  public interface IVersionInfoProvider : ITurntableApiComponent, IDeviceApiComponent
  {
    Task<TurntableVersionInfo> GetVersionInfo();
  }
}
