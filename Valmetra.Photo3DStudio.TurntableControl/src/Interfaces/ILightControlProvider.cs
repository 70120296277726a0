/*
 * Reports the lamp count, reads or sets one lamp's byte brightness by its index, or sets a common
 * brightness.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Interfaces
{
  using System.Threading.Tasks;
  using Common.Interfaces;

  public interface ILightControlProvider : ITurntableApiComponent, IDeviceApiComponent
  {
    Task<int> GetLampsCount();

    Task<byte> GetLampBrightness(int lampIndex);

    Task SetLampBrightness(int lampIndex, byte brightness);

    Task SetCommonBrightness(byte brightness);
  }
}
