/*
 * Asks the device for its accumulated step count; replies that are not status names are parsed as
 * an unsigned 64-bit number and exposed through AccumulatedStepsCount once the command has
 * finished.
 */
using System;

using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class GetAccumulatedStepsCountCommand : LantelinCommandBase
    {
        private ulong _accumulatedStepsCount;

        public GetAccumulatedStepsCountCommand()
            : base("GetAccumulatedStepsCount")
        {
        }

        public ulong AccumulatedStepsCount
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _accumulatedStepsCount;
            }
            private set
            {
                _accumulatedStepsCount = value;
            }
        }

        protected override void HandleCustomMessage(string message)
        {
            try
            {
                // A later numeric reply overwrites an earlier one; "-1" overflows ulong and is
                // rethrown as InvalidDataReceivedException.
                AccumulatedStepsCount = ulong.Parse(message);
            }
            catch (Exception)
            {
                throw new InvalidDataReceivedException("Cannot parse value from message.");
            }
        }
    }
}
