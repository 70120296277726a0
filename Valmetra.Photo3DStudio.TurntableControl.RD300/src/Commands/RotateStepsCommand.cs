/*
 * Starts a relative rotation by a signed step count: OnRun writes the direction, the magnitude
 * split into two 16-bit words and the start flag in one call and leaves the command Processing,
 * and OnIsRotatingChanged finishes it later.
 */
using System;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.TurntableControl.Interfaces;
using Valmetra.Photo3DStudio.TurntableControl.RD300.Base;

namespace Valmetra.Photo3DStudio.TurntableControl.RD300.Commands
{
    internal sealed class RotateStepsCommand : ModbusCommandBase
    {
        private readonly int _steps;

        public RotateStepsCommand(int steps)
        {
            _steps = steps;
        }

        internal override async Task OnRun(ModbusCommandRunner commandRunner)
        {
            // A rotation already in progress makes the command fail without any write.
            if (commandRunner.IsRotatingRegister.IsTrue)
            {
                Status = TurntableCommandStatus.Failed;
                return;
            }

            // Only a positive count selects direction 1; zero and negative counts write 0.
            ushort clockwise = _steps > 0 ? (ushort) 1 : (ushort) 0;

            // Widening to long before Math.Abs lets int.MinValue, which RotateInfinite uses for
            // counter-clockwise turns, become 2147483648 instead of overflowing.
            byte[] stepsBytes = BitConverter.GetBytes((uint) Math.Abs((long) _steps));

            // On a little-endian host, 70000 (0x00011170) splits into a lower word of 4464 and a
            // higher word of 1.
            ushort stepsLowerWord = BitConverter.ToUInt16(stepsBytes, 0);
            ushort stepsHigherWord = BitConverter.ToUInt16(stepsBytes, sizeof(ushort));

            await commandRunner.WriteRegistersAsync
                (
                    (commandRunner.RotationDirectionRegister, clockwise),
                    (commandRunner.RotateStepsLowerRegister, stepsLowerWord),
                    (commandRunner.RotateStepsHigherRegister, stepsHigherWord),
                    (commandRunner.StartRotationRegister, 1),
                    (commandRunner.IsRotatingRegister, 1)
                )
                .ConfigureAwait(false);

            Status = TurntableCommandStatus.Processing;
        }

        /// <summary>
        /// Only the falling edge finishes the command; a pending cancel turns the outcome into
        /// Canceled.
        /// </summary>
        internal void OnIsRotatingChanged(bool isRotating, bool isCancellationRequested)
        {
            if (!isRotating)
            {
                Status = isCancellationRequested
                    ? TurntableCommandStatus.Canceled
                    : TurntableCommandStatus.Success;
            }
        }
    }
}
