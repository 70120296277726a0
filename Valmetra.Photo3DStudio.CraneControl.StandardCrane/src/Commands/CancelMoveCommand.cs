/*
 * Defines the crane command whose command string is "c"; it expects no data lines, only the final
 * status.
 */
namespace Valmetra.Photo3DStudio.CraneControl.StandardCrane.Commands
{
    public sealed class CancelMoveCommand : StandardCraneCommandBase
    {
        public CancelMoveCommand() : base("c")
        {
        }
    }
}
