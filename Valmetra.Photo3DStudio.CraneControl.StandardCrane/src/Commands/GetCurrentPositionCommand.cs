/*
 * Runs the "q" command, which reads the crane's current position. The runner passes in the text
 * captured after "Position:", for example "1500". That text is parsed into the stored position,
 * which can only be read once the command has finished successfully.
 */
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;

namespace Valmetra.Photo3DStudio.CraneControl.StandardCrane.Commands
{
    public sealed class GetCurrentPositionCommand : StandardCraneCommandBase
    {
        private int _currentPosition;

        public GetCurrentPositionCommand() : base("q")
        {
        }

        public int CurrentPosition
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _currentPosition;
            }
            private set => _currentPosition = value;
        }

        public override void HandleCustomMessage(string message)
        {
            try
            {
                // Empty, non-numeric or overflowing text surfaces as InvalidDataReceivedException,
                // and the stored position stays unchanged.
                CurrentPosition = int.Parse(message);
            }
            catch (System.Exception)
            {
                throw new InvalidDataReceivedException("Cannot parse value from message.");
            }
        }
    }
}
