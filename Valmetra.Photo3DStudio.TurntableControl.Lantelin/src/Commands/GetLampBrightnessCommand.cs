/*
 * Reads one lamp's brightness: the lamp index is written into the command string and the
 * non-status reply is parsed as a single byte.
 */
using System;

using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class GetLampBrightnessCommand : LantelinCommandBase
    {
        private byte _lampBrightness;

        /// <summary>
        /// No range check is made on lampIndex; 2 yields "GetLampBrightness:2" and -1 is sent as
        /// written, "GetLampBrightness:-1".
        /// </summary>
        public GetLampBrightnessCommand(int lampIndex)
            : base($"GetLampBrightness:{lampIndex}")
        {
        }

        public byte LampBrightness
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _lampBrightness;
            }
            private set
            {
                _lampBrightness = value;
            }
        }

        protected override void HandleCustomMessage(string message)
        {
            try
            {
                // byte.Parse accepts 0 to 255 only, so "256" or "-1" overflow and become
                // InvalidDataReceivedException.
                LampBrightness = byte.Parse(message);
            }
            catch (Exception)
            {
                throw new InvalidDataReceivedException("Cannot parse value from message.");
            }
        }
    }
}
