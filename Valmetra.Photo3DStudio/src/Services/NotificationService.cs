/*
 * Shows toasts near the bottom-right corner of the primary screen when an export to disk or to the
 * cloud finishes, each with localized text and a link. One Notifier, configured in the
 * constructor, serves both calls. Each call shows its toast and returns an already completed task,
 * so awaiting it does not wait for the toast to go away.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using Catel.Services;
using ToastNotifications;
using ToastNotifications.Core;
using ToastNotifications.Position;
using Valmetra.Photo3DStudio.Core.Notifications;
using Valmetra.Photo3DStudio.Core.Notifications.Views;
using Valmetra.Photo3DStudio.Services.Interfaces;

namespace Valmetra.Photo3DStudio.Services
{
    /// <summary>
    /// Announces finished exports with toasts that open what was exported when clicked.
    /// </summary>
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// Where an uploaded photo set is found; the cloud export uploads to the same address.
        /// </summary>
        private const string CloudPhotoSetsUrl = "https://api.vendor.example/photosets/";

        private readonly ILanguageService _languageService;
        private readonly Notifier _notifier;

        public NotificationService(ILanguageService languageService)
        {
            _languageService = languageService;
            _notifier = new Notifier(configuration =>
            {
                // The toast is offset by 10 horizontally and 10 vertically from the bottom-right
                // corner.
                configuration.PositionProvider = new PrimaryScreenPositionProvider(Corner.BottomRight, 10, 10);
                configuration.NotificationLifetime = TimeSpan.FromSeconds(10);
            });
        }

        public Task ShowExportCompleted(string path)
        {
            // new Uri throws UriFormatException for a relative path, so path has to be absolute; a
            // Windows path such as C:\Exports\a.png becomes a file URI.
            _notifier.ShowCustomMessage(_languageService.GetString("Export completed, click to open"), new Uri(path));
            return Task.CompletedTask;
        }

        public Task ShowExportToCloudCompleted(string photoSetId)
        {
            // The id is appended directly after the base address's trailing slash, with no
            // separator added.
            _notifier.ShowCustomMessage(_languageService.GetString("3D photo uploaded, click to view"), new Uri(CloudPhotoSetsUrl + photoSetId));
            return Task.CompletedTask;
        }

        /// <summary>
        /// A toast with a message and a link.
        /// </summary>
        public class CustomNotification : NotificationBase
        {
            private FrameworkElement _displayPart;

            public CustomNotification(string message, Uri uri, NotificationType type)
            {
                Message = message;
                Uri = uri;
                Type = type;
            }

            public string Message { get; }

            public Uri Uri { get; }

            public NotificationType Type { get; }

            /// <summary>
            /// The view is built on first access and then reused; its DataContext is this
            /// notification, so the view's bindings see Message, Uri and Type.
            /// </summary>
            public override FrameworkElement DisplayPart => _displayPart ??= new CustomNotificationView { DataContext = this };
        }
    }
}
