/*
 * Converts between motor steps and degrees, asking the rotation provider for the number of steps
 * per full turn on every call.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Extensions
{
  using System;
  using System.Threading.Tasks;

  using Interfaces;

  public static class StepsDegreesConversions
  {
    public static async Task<double> GetDegrees(this IRotationProvider api, int steps)
    {
      var stepsPerRound = await api.GetStepsPerRound().ConfigureAwait(false);

      return 360d * steps / stepsPerRound;
    }

    public static async Task<int> GetSteps(this IRotationProvider api, double degrees)
    {
      var stepsPerRound = await api.GetStepsPerRound().ConfigureAwait(false);

      // Math.Round uses banker's rounding: with 200 steps per round, 0.9 degrees gives exactly 0.5
      // and rounds to 0 steps.
      return (int)Math.Round(stepsPerRound * degrees / 360);
    }
  }
}
