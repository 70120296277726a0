/*
 * Takes a snapshot of whether the device's cancellation flag is set and finishes synchronously
 * with Success; CancelRotationCommand checks and writes the same register.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.Commands
{
    internal sealed class GetIsCancellationRequestedCommand : ModbusCommandBase
    {
        private bool _isCancellationRequested;


        public bool IsCancellationRequested
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();

                return _isCancellationRequested;
            }
            private set => _isCancellationRequested = value;
        }

        internal override Task OnRun(ModbusCommandRunner commandRunner)
        {
            // IsTrue is read only at run time, so later changes of the flag are not reflected in
            // this command's value.
            IsCancellationRequested = commandRunner.IsCancellationRequestedRegister.IsTrue;

            Status = TurntableCommandStatus.Success;

            return Task.FromResult(0);
        }
    }
}
