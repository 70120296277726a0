/*
 * Rotates by degrees or steps, rotates without end, cancels rotation and tunes speed; each Start
 * variant returns an ITurntableCommand to track, where the plain variants return only a Task.
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Interfaces
{
  using System.Threading.Tasks;

  using Common.Interfaces;

  public interface IRotationProvider : ITurntableApiComponent, IDeviceApiComponent
  {
    Task CancelRotation();

    /// <summary>
    /// StepsDegreesConversions divides by this value, so it sets the scale of every conversion
    /// between degrees and steps.
    /// </summary>
    Task<int> GetStepsPerRound();

    Task RotateDegrees(double degrees);

    Task RotateSteps(int steps);

    Task RotateInfinite(bool clockwise);

    Task<ITurntableCommand> StartRotateDegreesCommand(double degrees);

    Task<ITurntableCommand> StartRotateStepsCommand(int steps);

    Task<ITurntableCommand> StartRotateInfiniteCommand(bool clockwise);

    Task<ITurntableCommand> StartCancelRotationCommand();

    Task SetTargetSpeed(double degreesPerSecond);

    Task<double> GetMaxAllowedSpeed();

    Task<double> GetInitialSpeed();
    
    void OverrideStepsPerRound(int newStepsPerRound);

    void DisableStepsPerRoundOverride();
  }
}
