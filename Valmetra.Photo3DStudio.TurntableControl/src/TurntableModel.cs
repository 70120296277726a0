/*
 * Turntable models, including Unknown, which ToModelName rejects with an exception.
 */
namespace Valmetra.Photo3DStudio.TurntableControl
{
  public enum TurntableModel
  {
    Lantelin,

    Lantelin100,

    LowTable,

    RD120,

    RD300,

    LantelinLegacy,

    SX60,

    Unknown
  }
}
