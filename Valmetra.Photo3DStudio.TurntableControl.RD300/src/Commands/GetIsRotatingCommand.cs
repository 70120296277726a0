/*
 * Takes a snapshot of the rotating flag as it stands when the command runs and completes at once
 * with Success, so the result can be stale after a rotation starts or stops.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.Commands
{
    internal sealed class GetIsRotatingCommand : ModbusCommandBase
    {
        private bool _isRotating;

        public bool IsRotating
        {
            get
            {
                // The stored flag is handed out only once ThrowIfNotFinishedSuccessfully passes.
                this.ThrowIfNotFinishedSuccessfully();

                return _isRotating;
            }
            private set => _isRotating = value;
        }

        internal override Task OnRun(ModbusCommandRunner commandRunner)
        {
            IsRotating = commandRunner.IsRotatingRegister.IsTrue;

            Status = TurntableCommandStatus.Success;

            return Task.FromResult(0);
        }
    }
}
