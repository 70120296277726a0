/*
 * Asks the device how many lamps it has, parsing the non-status reply as an int and exposing it
 * through LampsCount once the command has finished.
 */
using System;

using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class GetLampsCountCommand : LantelinCommandBase
    {
        private int _lampsCount;

        public GetLampsCountCommand()
            : base("GetLampsCount")
        {
        }

        public int LampsCount
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _lampsCount;
            }
            private set
            {
                _lampsCount = value;
            }
        }

        protected override void HandleCustomMessage(string message)
        {
            try
            {
                // A count of 0 parses like any other value; text such as "3 lamps" fails int.Parse
                // and is rethrown as InvalidDataReceivedException.
                LampsCount = int.Parse(message);
            }
            catch (Exception)
            {
                throw new InvalidDataReceivedException("Cannot parse value from message.");
            }
        }
    }
}
