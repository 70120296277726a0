/*
 * Adds a Notifier extension that queues a NotificationService.CustomNotification built from a
 * message, a URI and a type (Info by default), passing a factory lambda instead of a finished
 * instance.
 */
using System;
using Orchestra.Services;
using Valmetra.Photo3DStudio.Core.Notifications;
using ToastNotifications;
using ToastNotifications.Position;
using System.Windows;
using Orchestra;

namespace Valmetra.Photo3DStudio.Services
{
    public static class CustomMessageExtensions
    {
        public static void ShowCustomMessage(this Notifier notifier, string message, Uri uri, NotificationType type = NotificationType.Info)
        {
            notifier.Notify<NotificationService.CustomNotification>(() => new NotificationService.CustomNotification(
                message, 
                uri,
                type));
        }
    }
}
