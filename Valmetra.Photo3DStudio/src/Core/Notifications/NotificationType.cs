/*
 * Kinds of notification: information, warning and error.
 */
namespace Valmetra.Photo3DStudio.Core.Notifications
{
    public enum NotificationType
    {
        Info,
        Warning,
        Error,
    }
}
