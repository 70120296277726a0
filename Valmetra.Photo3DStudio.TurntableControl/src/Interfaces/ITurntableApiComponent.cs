namespace Valmetra.Photo3DStudio.TurntableControl.Interfaces
{
  using Common.Interfaces;

  /// <summary>
  /// Marks a component of a turntable (or crane) API.
  /// </summary>
  public interface ITurntableApiComponent : IDeviceApiComponent
  {
  }
}
