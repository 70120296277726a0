// Stand-in for ToastNotifications' notification base types (the package is not served): a
// notification is the WPF element it shows and can close itself.
using System;
using System.Windows;

namespace ToastNotifications.Core
{
    public interface INotification
    {
        /// <summary>The element shown in the toast.</summary>
        FrameworkElement DisplayPart { get; }

        /// <summary>Set by the notifier when shown; closes the toast.</summary>
        Action CloseAction { get; set; }
    }

    public abstract class NotificationBase : INotification
    {
        public abstract FrameworkElement DisplayPart { get; }

        public Action CloseAction { get; set; }

        public void Close()
        {
            CloseAction?.Invoke();
        }
    }
}
