/*
 * Builds the "r" continuous-rotation command: clockwise sends "r1", counter-clockwise "r0".
 */
using System;

namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin.Commands
{
    public sealed class RotateInfiniteCommand : LegacyLantelinCommandBase
    {
        public RotateInfiniteCommand(bool clockwise) : base($"r{Convert.ToInt32(clockwise)}")
        {
        }
    }
}
