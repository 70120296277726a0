/*
 * Maps each TurntableModel value to a display string; the strings do not always follow the enum
 * names, since LowTable yields MX-32.
 */
namespace Valmetra.Photo3DStudio.TurntableControl
{
  using System;
  using System.Diagnostics.CodeAnalysis;

  public static class TurntableModelExtensions
  {
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Yeah, it's long")]
    public static string ToModelName(this TurntableModel turntableModel)
    {
      switch (turntableModel)
      {
        case TurntableModel.Lantelin:
          return "LANTELIN";

        case TurntableModel.Lantelin100:
          return "LANTELIN-100";

        case TurntableModel.LowTable:
          return "MX-32";

        case TurntableModel.RD120:
          return "RD-120";

        case TurntableModel.RD300:
          return "RD-300";

        case TurntableModel.LantelinLegacy:
          return "LANTELIN/RD Series (old)";

        case TurntableModel.Unknown:
          // Unknown has no name and throws ArgumentException, so callers must filter it out before
          // asking for a name.
          throw new ArgumentException("Unknown turntable");

        case TurntableModel.SX60:
          return "SX-60";

        default:
          // Any integer cast to TurntableModel outside the declared members lands here, and so
          // would a newly added member until it gets its own case.
          throw new ArgumentOutOfRangeException(nameof(turntableModel), turntableModel, null);
      }
    }
  }
}
