// Stand-in for ToastNotifications' Notifier (the package is not served): each notification is
// shown in a small borderless topmost window, stacked from the configured corner, and closed
// after the configured lifetime or when the notification closes itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using ToastNotifications.Core;
using ToastNotifications.Position;

namespace ToastNotifications
{
    /// <summary>
    /// Shows each notification on the UI dispatcher in its own borderless, topmost window that does
    /// not take focus, closes it after NotificationLifetime or through the notification's
    /// CloseAction, and restacks the loaded windows from the position provider's corner whenever
    /// one renders or closes. With neither a configured dispatcher nor a current application,
    /// Notify and Dispose do nothing.
    /// </summary>
    public class NotifierConfiguration
    {
        public IPositionProvider PositionProvider { get; set; } = new PrimaryScreenPositionProvider(Corner.BottomRight, 10, 10);

        public TimeSpan NotificationLifetime { get; set; } = TimeSpan.FromSeconds(5);

        /// <summary>The UI dispatcher; the application's when not set.</summary>
        public Dispatcher Dispatcher { get; set; }
    }

    public class Notifier : IDisposable
    {
        private readonly NotifierConfiguration _configuration = new NotifierConfiguration();
        private readonly List<Window> _windows = new List<Window>();

        public Notifier(Action<NotifierConfiguration> configure)
        {
            configure?.Invoke(_configuration);
        }

        public void Notify<T>(Func<T> createNotification) where T : INotification
        {
            Dispatcher dispatcher = _configuration.Dispatcher ?? Application.Current?.Dispatcher;
            dispatcher?.BeginInvoke(new Action(() => Show(createNotification())));
        }

        public void Dispose()
        {
            Dispatcher dispatcher = _configuration.Dispatcher ?? Application.Current?.Dispatcher;
            dispatcher?.Invoke(() =>
            {
                foreach (Window window in _windows.ToArray())
                {
                    window.Close();
                }
            });
        }

        private void Show(INotification notification)
        {
            var window = new Window
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                Content = notification.DisplayPart
            };
            var timer = new DispatcherTimer { Interval = _configuration.NotificationLifetime };
            timer.Tick += (sender, args) => window.Close();
            notification.CloseAction = window.Close;
            window.Closed += (sender, args) =>
            {
                timer.Stop();
                _windows.Remove(window);
                Arrange();
            };
            window.ContentRendered += (sender, args) => Arrange();
            _windows.Add(window);
            window.Show();
            timer.Start();
        }

        private void Arrange()
        {
            double offset = 0;
            foreach (Window window in _windows.Where(w => w.IsLoaded))
            {
                Point position = _configuration.PositionProvider.GetPosition(window.ActualWidth, window.ActualHeight, offset);
                window.Left = position.X;
                window.Top = position.Y;
                offset += window.ActualHeight;
            }
        }
    }
}
