namespace Valmetra.Photo3DStudio.TurntableControl.Interfaces
{
  using Common.Interfaces;

  /// <summary>
  /// A component-based device API that also exposes a connection description string.
  /// </summary>
  public interface ITurntableApi : IComponentBasedDeviceApi
  {
    string ConnectionInfo { get; }
  }
}
