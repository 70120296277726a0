/*
 * Internal query, visible only inside this assembly, for whether photo shooting is in progress;
 * the device's integer reply is turned into a bool and read through IsShootingPhotos.
 */
using System;

using Valmetra.Photo3DStudio.TurntableControl.Exceptions;
using Valmetra.Photo3DStudio.TurntableControl.Extensions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    internal sealed class GetIsShootingPhotosCommand : LantelinCommandBase
    {
        private bool _isShootingPhotos;

        public GetIsShootingPhotosCommand()
            : base("GetIsShootingPhotos")
        {
        }

        public bool IsShootingPhotos
        {
            get
            {
                this.ThrowIfNotFinishedSuccessfully();
                return _isShootingPhotos;
            }
            private set
            {
                _isShootingPhotos = value;
            }
        }

        protected override void HandleCustomMessage(string message)
        {
            try
            {
                // Same zero-is-false rule as the other flag queries: "0" gives false and "1" gives
                // true; an unparsable reply surfaces as InvalidDataReceivedException.
                IsShootingPhotos = int.Parse(message) != 0;
            }
            catch (Exception)
            {
                throw new InvalidDataReceivedException("Cannot parse value from message.");
            }
        }
    }
}
