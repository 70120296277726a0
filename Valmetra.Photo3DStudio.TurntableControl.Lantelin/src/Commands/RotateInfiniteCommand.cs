/*
 * Starts endless rotation; Convert.ToInt32 turns the direction flag into 1 or 0, so clockwise
 * sends "RotateInfinite:1", and non-status replies are rejected.
 */
using System;

using Valmetra.Photo3DStudio.TurntableControl.Exceptions;

namespace Valmetra.Photo3DStudio.TurntableControl.Lantelin.Commands
{
    public sealed class RotateInfiniteCommand : LantelinCommandBase
    {
        public RotateInfiniteCommand(bool clockwise)
            : base($"RotateInfinite:{Convert.ToInt32(clockwise)}")
        {
        }

        protected override void HandleCustomMessage(string message)
        {
            throw new InvalidDataReceivedException("No additional messages expected for this command.");
        }
    }
}
