/*
 * Result codes for autofocus, with explicit numbers: 0 for success, 1 when focus fails, 2 for
 * unknown errors.
 */
namespace Valmetra.Photo3DStudio.Core.Models
{
    public enum AfResult
    {
        Success = 0,
        CannotFocus = 1,
        UnknownError = 2
    }
}
