/*
 * Code-behind that opens the notification's URI through the shell.
 */
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Input;
using static Valmetra.Photo3DStudio.Services.NotificationService;

namespace Valmetra.Photo3DStudio.Core.Notifications.Views
{
    /// <summary>
    /// The toast of a <see cref="CustomNotification"/>: a click opens its link and closes it.
    /// </summary>
    public partial class CustomNotificationView : UserControl
    {
        public CustomNotificationView()
        {
            InitializeComponent();
        }

        private void OnClick(object sender, MouseButtonEventArgs e)
        {
            var notification = (CustomNotification)DataContext;
            // A file URI is passed as a local path; any other URI is passed as its full absolute
            // text.
            var target = notification.Uri.IsFile ? notification.Uri.LocalPath : notification.Uri.AbsoluteUri;
            Process.Start(new ProcessStartInfo(target) { UseShellExecute = true });
            // Closed only after the launch returns; if Process.Start throws, the notification
            // stays open.
            notification.Close();
        }
    }
}
