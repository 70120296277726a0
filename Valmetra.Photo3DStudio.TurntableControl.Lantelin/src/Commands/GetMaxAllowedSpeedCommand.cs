/*
 * Reads the device's maximum allowed speed in steps per second; the non-status reply is parsed as
 * an int and held until the command finishes.
 */
using System;

using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class GetMaxAllowedSpeedCommand : LantelinCommandBase
    {
        private int _maxAllowedSpeed;

        public GetMaxAllowedSpeedCommand()
            : base("GetMaxAllowedSpeed")
        {
        }

        public int MaxAllowedStepsPerSecond
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _maxAllowedSpeed;
            }
            private set
            {
                _maxAllowedSpeed = value;
            }
        }

        protected override void HandleCustomMessage(string message)
        {
            try
            {
                // Values beyond int range, such as "3000000000", overflow and are rethrown as
                // InvalidDataReceivedException.
                MaxAllowedStepsPerSecond = int.Parse(message);
            }
            catch (Exception)
            {
                throw new InvalidDataReceivedException("Cannot parse value from message.");
            }
        }
    }
}
