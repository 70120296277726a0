/*
 * Builds the "p" command from a signed step count and keeps the count: 640 sends "p640", -640
 * sends "p-640".
 */
namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin.Commands
{
    public sealed class RotateStepsCommand : LegacyLantelinCommandBase
    {
        public readonly int StepsCount;

        public RotateStepsCommand(int steps) : base($"p{steps}")
        {
            StepsCount = steps;
        }
    }
}
