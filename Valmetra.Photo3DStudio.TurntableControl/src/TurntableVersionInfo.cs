/*
 * Holds a turntable's firmware version, internal model name, model and feature list in readonly
 * fields that the constructor sets once.
 */
namespace Valmetra.Photo3DStudio.TurntableControl
{
  using System.Collections.Generic;

  public class TurntableVersionInfo
  {
    public readonly string FirmwareVersion;

    public readonly string InternalModelName;

    public readonly TurntableModel Model;

    public readonly IReadOnlyList<string> Features;

    public TurntableVersionInfo(
      string firmwareVersion, 
      string internalModelName, 
      TurntableModel model,
      IReadOnlyList<string> features)
    {
      this.FirmwareVersion = firmwareVersion;
      this.InternalModelName = internalModelName;
      this.Model = model;
      // The list reference is stored as given, with no copy and no null check.
      this.Features = features;
    }
  }
}
