/*
 * Reads whether manual rotation mode is on; the integer reply is converted to a bool and readable
 * through IsManualRotationModeEnabled after completion.
 */
using System;

using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class GetManualRotationModeEnabledCommand : LantelinCommandBase
    {
        private bool _manualRotationModeEnabled;

        public GetManualRotationModeEnabledCommand()
            : base("GetManualRotationModeEnabled")
        {
        }

        public bool IsManualRotationModeEnabled
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _manualRotationModeEnabled;
            }
            private set
            {
                _manualRotationModeEnabled = value;
            }
        }

        protected override void HandleCustomMessage(string message)
        {
            try
            {
                // Only zero forms such as "0" or "00" read as disabled; every other integer reads
                // as enabled, and non-numeric text throws.
                IsManualRotationModeEnabled = int.Parse(message) != 0;
            }
            catch (Exception)
            {
                throw new InvalidDataReceivedException("Cannot parse value from message.");
            }
        }
    }
}
