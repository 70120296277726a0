/*
 * Builds a move command whose string is "p" followed by the target, so new MoveCommand(250) sends
 * "p250". The runner later matches "#p250.#SUCCESS" against that same string. If a data line is
 * forwarded to this command, its parsed value replaces the stored target.
 */
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;

namespace Valmetra.Photo3DStudio.CraneControl.StandardCrane.Commands
{
    public sealed class MoveCommand : StandardCraneCommandBase
    {
        private int _targetPosition;

        public MoveCommand(int targetPosition) : base($"p{targetPosition}")
        {
            // Stored through the private setter, yet the getter still throws until the command has
            // finished successfully.
            TargetPosition = targetPosition;
        }

        public int TargetPosition
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _targetPosition;
            }
            private set => _targetPosition = value;
        }

        public override void HandleCustomMessage(string message)
        {
            try
            {
                TargetPosition = int.Parse(message);
            }
            catch (System.Exception)
            {
                throw new InvalidDataReceivedException("Cannot parse value from message.");
            }
        }
    }
}
