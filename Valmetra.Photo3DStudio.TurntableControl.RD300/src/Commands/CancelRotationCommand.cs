/*
 * Runs a cancel request as a two-phase command: OnRun raises the device's cancellation flag and
 * leaves the command Processing, and the command reaches Success only when
 * OnIsCancellationRequestedChanged reports that the flag has dropped back to false.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.Commands
{
    internal sealed class CancelRotationCommand : ModbusCommandBase
    {
        internal override async Task OnRun(ModbusCommandRunner commandRunner)
        {
            // Fails without writing anything when a cancel is already pending or nothing is
            // rotating.
            if (commandRunner.IsCancellationRequestedRegister.IsTrue || !commandRunner.IsRotatingRegister.IsTrue)
            {
                Status = TurntableCommandStatus.Failed;
                return;
            }

            await commandRunner.WriteRegistersAsync((commandRunner.IsCancellationRequestedRegister, 1)).ConfigureAwait(false);

            Status = TurntableCommandStatus.Processing;
        }

        internal void OnIsCancellationRequestedChanged(bool isCancellationRequested)
        {
            if (!isCancellationRequested)
            {
                Status = TurntableCommandStatus.Success;
            }
        }
    }
}
