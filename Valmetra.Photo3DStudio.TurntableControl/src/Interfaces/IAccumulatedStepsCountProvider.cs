/*
 * A device API component that resets and reads an accumulated step counter, returned as an
 * unsigned 64-bit value.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Interfaces
{
  using System.Threading.Tasks;
  using Common.Interfaces;

  public interface IAccumulatedStepsCountProvider : ITurntableApiComponent, IDeviceApiComponent
  {
    Task ResetAccumulatedStepsCount();

    Task<ulong> GetAccumulatedStepsCount();
  }
}
