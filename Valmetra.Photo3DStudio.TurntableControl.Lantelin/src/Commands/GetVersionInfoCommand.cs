/*
 * Requests version text from the device and keeps the raw reply string, unparsed, for reading
 * after the command finishes.
 */
using Valmetra.Photo3DStudio.TurntableControl.Extensions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class GetVersionInfoCommand : LantelinCommandBase
    {
        private string _versionString;

        public GetVersionInfoCommand()
            : base("GetVersionInfo")
        {
        }

        public string VersionString
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _versionString;
            }
            private set
            {
                _versionString = value;
            }
        }

        protected override void HandleCustomMessage(string message)
        {
            // Any reply that is not a status name is accepted as-is, so this command never raises
            // InvalidDataReceivedException; a later reply overwrites.
            VersionString = message;
        }
    }
}
