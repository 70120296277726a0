// Stands in for Catel (the WPF implementations of Catel.Services and their default registration): message boxes,
// dialogs found by view-model name, the UI dispatcher, the open-file dialog, closing the application, and key
// gestures of the command manager's commands.
namespace Catel
{
    using System.Windows;
    using System.Windows.Input;
    using Catel.IoC;
    using Catel.MVVM;
    using Catel.Services;

    /// <summary>
    /// Called by the core's ServiceLocator.Default when it is created, as Catel registers its defaults.
    /// </summary>
    public static class CatelWpfRegistrations
    {
        public static void Register(IServiceLocator serviceLocator)
        {
            serviceLocator.RegisterType<IMessageService, MessageService>();
            serviceLocator.RegisterType<IUIVisualizerService, UIVisualizerService>();
            serviceLocator.RegisterType<IDispatcherService, DispatcherService>();
            serviceLocator.RegisterType<IOpenFileService, OpenFileService>();
            serviceLocator.RegisterType<INavigationService, NavigationService>();
            KeyGestures.Register();
        }
    }

    internal static class KeyGestures
    {
        public static void Register()
        {
            EventManager.RegisterClassHandler(typeof(Window), UIElement.KeyDownEvent, new KeyEventHandler(OnKeyDown));
        }

        /// <summary>
        /// Runs the command whose gesture is the pressed key with the current modifiers.
        /// </summary>
        private static void OnKeyDown(object sender, KeyEventArgs e)
        {
            var commandManager = ServiceLocator.Default.ResolveType<ICommandManager>();
            var key = (int)(e.Key == Key.System ? e.SystemKey : e.Key);
            var modifiers = (int)Keyboard.Modifiers;
            foreach (var commandName in commandManager.GetCommands())
            {
                var gesture = commandManager.GetInputGesture(commandName);
                var command = commandManager.GetCommand(commandName);
                if (gesture != null && gesture.Matches(key, modifiers) && command.CanExecute(null))
                {
                    command.Execute(null);
                    e.Handled = true;
                    return;
                }
            }
        }
    }
}

namespace Catel.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    using Catel.IoC;
    using Catel.MVVM;
    using Catel.Windows;

    public class DispatcherService : IDispatcherService
    {
        private static Dispatcher Dispatcher => Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

        /// <summary>
        /// This stub ignores onlyInvokeWhenNoAccess. When the calling thread already has access,
        /// the action always runs directly. Catel's DispatcherService sends it through the
        /// dispatcher when the flag is false.
        /// </summary>
        public void Invoke(Action action, bool onlyInvokeWhenNoAccess = true)
        {
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.Invoke(action);
            }
        }

        public void BeginInvoke(Action action, bool onlyBeginInvokeWhenNoAccess = true)
        {
            if (onlyBeginInvokeWhenNoAccess && Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.BeginInvoke(action);
            }
        }

        public Task InvokeAsync(Action action) => Dispatcher.InvokeAsync(action).Task;

        public Task<T> InvokeAsync<T>(Func<T> func) => Dispatcher.InvokeAsync(func).Task;

        public Task InvokeTaskAsync(Func<Task> func) => Dispatcher.InvokeAsync(func).Task.Unwrap();

        public Task<T> InvokeTaskAsync<T>(Func<Task<T>> func) => Dispatcher.InvokeAsync(func).Task.Unwrap();
    }

    public class MessageService : IMessageService
    {
        public Task<MessageResult> ShowAsync(string message, string caption = "", MessageButton button = MessageButton.OK, MessageImage icon = MessageImage.None)
        {
            return new DispatcherService().InvokeAsync(() =>
            {
                var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
                var result = owner is null
                    ? MessageBox.Show(message, caption, (MessageBoxButton)button, ToImage(icon))
                    : MessageBox.Show(owner, message, caption, (MessageBoxButton)button, ToImage(icon));
                switch (result)
                {
                    case MessageBoxResult.OK: return MessageResult.OK;
                    case MessageBoxResult.Cancel: return MessageResult.Cancel;
                    case MessageBoxResult.Yes: return MessageResult.Yes;
                    case MessageBoxResult.No: return MessageResult.No;
                    default: return MessageResult.None;
                }
            });
        }

        public Task<MessageResult> ShowErrorAsync(Exception exception) => ShowErrorAsync(exception.Message);

        public Task<MessageResult> ShowErrorAsync(string message, string caption = "") => ShowAsync(message, string.IsNullOrEmpty(caption) ? "Error" : caption, MessageButton.OK, MessageImage.Error);

        public Task<MessageResult> ShowWarningAsync(string message, string caption = "") => ShowAsync(message, string.IsNullOrEmpty(caption) ? "Warning" : caption, MessageButton.OK, MessageImage.Warning);

        public Task<MessageResult> ShowInformationAsync(string message, string caption = "") => ShowAsync(message, string.IsNullOrEmpty(caption) ? "Information" : caption, MessageButton.OK, MessageImage.Information);

        private static MessageBoxImage ToImage(MessageImage image)
        {
            switch (image)
            {
                case MessageImage.Information: return MessageBoxImage.Information;
                case MessageImage.Question: return MessageBoxImage.Question;
                case MessageImage.Exclamation: return MessageBoxImage.Exclamation;
                case MessageImage.Warning: return MessageBoxImage.Warning;
                case MessageImage.Error: return MessageBoxImage.Error;
                default: return MessageBoxImage.None;
            }
        }
    }

    public class OpenFileService : IOpenFileService
    {
        public Task<DetermineOpenFileResult> DetermineFileAsync(DetermineOpenFileContext context)
        {
            return new DispatcherService().InvokeAsync(() =>
            {
                var dialog = new Microsoft.Win32.OpenFileDialog
                {
                    FileName = context.FileName ?? string.Empty,
                    Filter = context.Filter ?? string.Empty,
                    InitialDirectory = context.InitialDirectory ?? string.Empty,
                    Title = context.Title ?? string.Empty,
                    Multiselect = context.AllowMultiSelect,
                    CheckFileExists = context.CheckFileExists,
                };
                var ok = dialog.ShowDialog() == true;
                return new DetermineOpenFileResult
                {
                    Result = ok,
                    FileName = ok ? dialog.FileName : null,
                    FileNames = ok ? dialog.FileNames : Array.Empty<string>(),
                };
            });
        }
    }

    public class NavigationService : INavigationService
    {
        /// <summary>
        /// Closes the main window, so its normal closing path runs; shuts down when there is none.
        /// </summary>
        public void CloseApplication()
        {
            new DispatcherService().Invoke(() =>
            {
                var mainWindow = Application.Current?.MainWindow;
                if (mainWindow != null)
                {
                    mainWindow.Close();
                }
                else
                {
                    Application.Current?.Shutdown();
                }
            });
        }
    }

    /// <summary>
    /// Shows the window for a view model: one registered for its type, else the type named like it with Window or
    /// View in place of ViewModel (a view that is no window is shown inside a DataWindow).
    /// </summary>
    public class UIVisualizerService : IUIVisualizerService
    {
        private readonly Dictionary<Type, Type> _registrations = new Dictionary<Type, Type>();

        public void Register(Type viewModelType, Type windowType, bool throwExceptionIfExists = true)
        {
            if (_registrations.ContainsKey(viewModelType) && throwExceptionIfExists)
            {
                throw new InvalidOperationException($"'{viewModelType.FullName}' already has a window");
            }

            _registrations[viewModelType] = windowType;
        }

        public Task<bool?> ShowDialogAsync(IViewModel viewModel, EventHandler<UICompletedEventArgs> completedProc = null)
        {
            return new DispatcherService().InvokeAsync(() =>
            {
                var window = CreateWindow(viewModel);
                var result = window.ShowDialog();
                completedProc?.Invoke(this, new UICompletedEventArgs(viewModel, result));
                return result;
            });
        }

        public Task<bool?> ShowAsync(IViewModel viewModel, EventHandler<UICompletedEventArgs> completedProc = null)
        {
            var completion = new TaskCompletionSource<bool?>();
            new DispatcherService().BeginInvoke(() =>
            {
                var window = CreateWindow(viewModel);
                window.Closed += (sender, e) =>
                {
                    var result = (window as DataWindow)?.Result;
                    completedProc?.Invoke(this, new UICompletedEventArgs(viewModel, result));
                    completion.TrySetResult(result);
                };
                window.Show();
            });
            return completion.Task;
        }

        private Window CreateWindow(IViewModel viewModel)
        {
            var viewType = FindViewType(viewModel.GetType())
                ?? throw new InvalidOperationException($"No window or view found for '{viewModel.GetType().FullName}'");
            var view = ServiceLocator.Default.ResolveType<IoC.ITypeFactory>().CreateInstance(viewType);
            var window = view as Window ?? new DataWindow(DataWindowMode.OkCancel) { Content = view, SizeToContent = SizeToContent.WidthAndHeight };
            window.DataContext = viewModel;
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive) ?? Application.Current?.MainWindow;
            if (owner != null && !ReferenceEquals(owner, window) && owner.IsLoaded)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            return window;
        }

        private Type FindViewType(Type viewModelType)
        {
            for (var type = viewModelType; type != null && type != typeof(ViewModelBase); type = type.BaseType)
            {
                if (_registrations.TryGetValue(type, out var registered))
                {
                    return registered;
                }
            }

            var baseName = viewModelType.Name.EndsWith("ViewModel", StringComparison.Ordinal) ? viewModelType.Name.Substring(0, viewModelType.Name.Length - "ViewModel".Length) : viewModelType.Name;
            var candidates = new[] { viewModelType.Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic && a != viewModelType.Assembly))
                .SelectMany(GetTypes)
                .Where(t => !t.IsAbstract && (t.Name == baseName + "Window" || t.Name == baseName + "View") && (typeof(Window).IsAssignableFrom(t) || typeof(FrameworkElement).IsAssignableFrom(t)))
                .ToList();
            var expectedNamespace = viewModelType.Namespace?.Replace("ViewModels", "Views");
            return candidates.OrderByDescending(t => t.Namespace == expectedNamespace).ThenByDescending(t => typeof(Window).IsAssignableFrom(t)).FirstOrDefault();
        }

        private static IEnumerable<Type> GetTypes(System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }
    }
}
