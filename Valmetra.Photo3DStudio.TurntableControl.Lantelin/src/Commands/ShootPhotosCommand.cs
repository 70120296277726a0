using System;

using Valmetra.Photo3DStudio.TurntableControl.Exceptions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    /// <summary>
    /// Starts a photo sequence for the given photo count; the device sends back the number of steps
    /// it will rotate.
    /// </summary>
    internal sealed class ShootPhotosCommand : LantelinCommandBase
    {
        private int _stepsToRotate;

        public ShootPhotosCommand(int photosCount)
            : base($"ShootPhotos:{photosCount}")
        {
        }

        public int StepsToRotate
        {
            get
            {
                // Unlike the other value commands, this check does not require success: any status
                // other than NotRun, Processing or Aborted lets the value through, even if no
                // number arrived and it is still zero.
                if (Status == Interfaces.TurntableCommandStatus.NotRun
                    || Status == Interfaces.TurntableCommandStatus.Processing
                    || Status == Interfaces.TurntableCommandStatus.Aborted)
                {
                    throw new TurntableCommandDataAccessException("Unable to access rotation steps count because value was not received.");
                }

                return _stepsToRotate;
            }
            private set
            {
                _stepsToRotate = value;
            }
        }

        protected override void HandleCustomMessage(string message)
        {
            try
            {
                // A reply that is not a valid int becomes InvalidDataReceivedException.
                StepsToRotate = int.Parse(message);
            }
            catch (Exception)
            {
                throw new InvalidDataReceivedException("Cannot parse value from message.");
            }
        }
    }
}
