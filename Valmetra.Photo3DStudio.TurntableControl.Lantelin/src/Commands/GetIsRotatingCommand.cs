/*
 * Reads whether the turntable is rotating; a non-status reply is parsed as an integer flag and
 * held until read through IsRotating.
 */
using System;

using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class GetIsRotatingCommand : LantelinCommandBase
    {
        private bool _isRotating;

        public GetIsRotatingCommand()
            : base("GetIsRotating")
        {
        }

        public bool IsRotating
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _isRotating;
            }
            private set
            {
                _isRotating = value;
            }
        }

        protected override void HandleCustomMessage(string message)
        {
            try
            {
                // Zero maps to false and every other integer to true, so "2" reads as rotating;
                // non-numeric text is rethrown as InvalidDataReceivedException.
                IsRotating = int.Parse(message) != 0;
            }
            catch (Exception)
            {
                throw new InvalidDataReceivedException("Cannot parse value from message.");
            }
        }
    }
}
