/*
 * Defines the legacy command whose wire text is "c0", sent to stop a rotation in progress.
 */
using Valmetra.Photo3DStudio.TurntableControl.Exceptions;

namespace Valmetra.Photo3DStudio.TurntableControl.Legacy.Lantelin.Commands
{
    public sealed class CancelRotationCommand : LegacyLantelinCommandBase
    {
        public CancelRotationCommand() : base("c0")
        {
        }
    }
}
