/*
 * Defines the "i0" query command, which expects one integer reply stored in VersionNumber,
 * readable behind the ThrowIfNotFinishedSuccessfully guard. The version provider turns a reply of
 * 4 into the string "v4". Any parse failure becomes InvalidDataReceivedException.
 */
using System;
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;

namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin.Commands
{
    public sealed class GetVersionInfoCommand : LegacyLantelinCommandBase
    {
        private int _versionNumber;

        public GetVersionInfoCommand() : base("i0")
        {
        }

        public int VersionNumber
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _versionNumber;
            }
            private set { _versionNumber = value; }
        }

        public override void HandleCustomMessage(string message)
        {
            try
            {
                VersionNumber = Int32.Parse(message);
            }
            catch (Exception)
            {
                throw new InvalidDataReceivedException("Cannot parse value from message.");
            }
        }
    }
}
