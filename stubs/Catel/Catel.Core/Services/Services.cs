// Stands in for Catel (Catel.Services): the service interfaces the code calls, and the implementations that need
// no WPF (process, language, configuration). The WPF ones live in Catel.MVVM.Wpf.
namespace Catel.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Resources;
    using System.Threading.Tasks;
    using System.Xml.Linq;
    using Catel.IoC;
    using Catel.MVVM;

    public enum MessageButton
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel,
    }

    public enum MessageImage
    {
        None,
        Information,
        Question,
        Exclamation,
        Warning,
        Error,
    }

    public enum MessageResult
    {
        None,
        OK,
        Cancel,
        Yes,
        No,
    }

    public interface IMessageService
    {
        Task<MessageResult> ShowAsync(string message, string caption = "", MessageButton button = MessageButton.OK, MessageImage icon = MessageImage.None);
        Task<MessageResult> ShowErrorAsync(Exception exception);
        Task<MessageResult> ShowErrorAsync(string message, string caption = "");
        Task<MessageResult> ShowWarningAsync(string message, string caption = "");
        Task<MessageResult> ShowInformationAsync(string message, string caption = "");
    }

    public class UICompletedEventArgs : EventArgs
    {
        public UICompletedEventArgs(IViewModel viewModel, bool? result)
        {
            ViewModel = viewModel;
            Result = result;
        }

        public IViewModel ViewModel { get; }
        public bool? Result { get; }
    }

    public interface IUIVisualizerService
    {
        Task<bool?> ShowAsync(IViewModel viewModel, EventHandler<UICompletedEventArgs> completedProc = null);
        Task<bool?> ShowDialogAsync(IViewModel viewModel, EventHandler<UICompletedEventArgs> completedProc = null);
        void Register(Type viewModelType, Type windowType, bool throwExceptionIfExists = true);
    }

    public static class UIVisualizerServiceExtensions
    {
        public static Task<bool?> ShowDialogAsync<TViewModel>(this IUIVisualizerService uiVisualizerService, object model = null, EventHandler<UICompletedEventArgs> completedProc = null)
            where TViewModel : IViewModel
        {
            var viewModel = IoC.ServiceLocator.Default.ResolveType<IViewModelFactory>().CreateViewModel(typeof(TViewModel), model);
            return uiVisualizerService.ShowDialogAsync(viewModel, completedProc);
        }

        public static Task<bool?> ShowAsync<TViewModel>(this IUIVisualizerService uiVisualizerService, object model = null, EventHandler<UICompletedEventArgs> completedProc = null)
            where TViewModel : IViewModel
        {
            var viewModel = IoC.ServiceLocator.Default.ResolveType<IViewModelFactory>().CreateViewModel(typeof(TViewModel), model);
            return uiVisualizerService.ShowAsync(viewModel, completedProc);
        }
    }

    public interface IDispatcherService
    {
        void Invoke(Action action, bool onlyInvokeWhenNoAccess = true);
        void BeginInvoke(Action action, bool onlyBeginInvokeWhenNoAccess = true);
        Task InvokeAsync(Action action);
        Task<T> InvokeAsync<T>(Func<T> func);
        Task InvokeTaskAsync(Func<Task> func);

        Task<T> InvokeTaskAsync<T>(Func<Task<T>> func);
    }

    public class DetermineOpenFileContext
    {
        public string FileName { get; set; }
        public string Filter { get; set; }
        public string InitialDirectory { get; set; }
        public string Title { get; set; }
        public bool AllowMultiSelect { get; set; }
        public bool CheckFileExists { get; set; } = true;
    }

    public class DetermineOpenFileResult
    {
        public bool Result { get; set; }
        public string FileName { get; set; }
        public string[] FileNames { get; set; } = Array.Empty<string>();
    }

    public interface IOpenFileService
    {
        Task<DetermineOpenFileResult> DetermineFileAsync(DetermineOpenFileContext context);
    }

    public delegate void ProcessCompletedDelegate(int exitCode);

    public interface IProcessService
    {
        void StartProcess(string fileName, string arguments = "", ProcessCompletedDelegate processCompletedCallback = null);
    }

    public class ProcessService : IProcessService
    {
        public void StartProcess(string fileName, string arguments = "", ProcessCompletedDelegate processCompletedCallback = null)
        {
            var process = Process.Start(new ProcessStartInfo(fileName, arguments ?? string.Empty) { UseShellExecute = true });
            if (process != null && processCompletedCallback != null)
            {
                process.EnableRaisingEvents = true;
                process.Exited += (sender, e) => processCompletedCallback(process.ExitCode);
            }
        }
    }

    public interface INavigationService
    {
        void CloseApplication();
    }

    public interface ILanguageSource
    {
        string GetSource();
    }

    /// <summary>
    /// A .resx resource set: "AssemblyName" and "Full.Resource.Name" (without .resources).
    /// </summary>
    public class LanguageResourceSource : ILanguageSource
    {
        public LanguageResourceSource(string assemblyName, string namespaceName, string resourceFileName)
        {
            AssemblyName = assemblyName;
            ResourceName = $"{namespaceName}.{resourceFileName}";
        }

        public string AssemblyName { get; }
        public string ResourceName { get; }

        public string GetSource() => $"{ResourceName}, {AssemblyName}";
    }

    public interface ILanguageService
    {
        CultureInfo FallbackCulture { get; set; }
        CultureInfo PreferredCulture { get; set; }
        bool CacheResults { get; set; }

        event EventHandler<EventArgs> LanguageUpdated;

        void RegisterLanguageSource(ILanguageSource languageSource);
        void PreloadLanguageSources();
        void ClearLanguageResources();
        string GetString(string resourceName);
        string GetString(string resourceName, CultureInfo cultureInfo);
    }

    /// <summary>
    /// Looks strings up in the registered resource sources, newest first.
    /// </summary>
    public class LanguageService : ILanguageService
    {
        private readonly List<ILanguageSource> _sources = new List<ILanguageSource>();
        private readonly Dictionary<ILanguageSource, ResourceManager> _managers = new Dictionary<ILanguageSource, ResourceManager>();
        private CultureInfo _preferredCulture = CultureInfo.CurrentUICulture;

        public CultureInfo FallbackCulture { get; set; } = CultureInfo.InvariantCulture;

        public CultureInfo PreferredCulture
        {
            get => _preferredCulture;
            set
            {
                if (!Equals(_preferredCulture, value))
                {
                    _preferredCulture = value;
                    LanguageUpdated?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// CacheResults is stored but never read in this stub: nothing caches the looked-up
        /// strings, and each GetString call asks the ResourceManagers again. Only the
        /// ResourceManager built for each source is kept, whatever this flag says. Catel's
        /// LanguageService caches the strings it finds while this is true.
        /// </summary>
        public bool CacheResults { get; set; } = true;

        public event EventHandler<EventArgs> LanguageUpdated;

        public void RegisterLanguageSource(ILanguageSource languageSource) => _sources.Insert(0, languageSource);

        public void PreloadLanguageSources()
        {
            foreach (var source in _sources)
            {
                GetManager(source);
            }
        }

        public void ClearLanguageResources() => _managers.Clear();

        public string GetString(string resourceName) => GetString(resourceName, PreferredCulture) ?? GetString(resourceName, FallbackCulture);

        public string GetString(string resourceName, CultureInfo cultureInfo)
        {
            foreach (var source in _sources)
            {
                var value = GetManager(source)?.GetString(resourceName, cultureInfo);
                if (value != null)
                {
                    return value;
                }
            }

            return null;
        }

        private ResourceManager GetManager(ILanguageSource source)
        {
            if (!_managers.TryGetValue(source, out var manager))
            {
                try
                {
                    var parts = source.GetSource().Split(',');
                    var assembly = System.Reflection.Assembly.Load(parts[1].Trim());
                    manager = new ResourceManager(parts[0].Trim(), assembly);
                }
                catch (Exception)
                {
                    manager = null;
                }

                _managers[source] = manager;
            }

            return manager;
        }
    }
}

namespace Catel.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    public enum ConfigurationContainer
    {
        Local,
        Roaming,
    }

    public class ConfigurationChangedEventArgs : EventArgs
    {
        public ConfigurationChangedEventArgs(string key, object newValue, ConfigurationContainer container)
        {
            Key = key;
            NewValue = newValue;
            Container = container;
        }

        public string Key { get; }
        public object NewValue { get; }
        public ConfigurationContainer Container { get; }
    }

    public interface IConfigurationService
    {
        event EventHandler<ConfigurationChangedEventArgs> ConfigurationChanged;

        T GetValue<T>(ConfigurationContainer container, string key, T defaultValue = default);
        void SetValue(ConfigurationContainer container, string key, object value);
        bool IsValueAvailable(ConfigurationContainer container, string key);
    }

    public static class ConfigurationServiceExtensions
    {
        public static T GetRoamingValue<T>(this IConfigurationService configurationService, string key, T defaultValue = default) =>
            configurationService.GetValue(ConfigurationContainer.Roaming, key, defaultValue);

        public static void SetRoamingValue(this IConfigurationService configurationService, string key, object value) =>
            configurationService.SetValue(ConfigurationContainer.Roaming, key, value);

        public static T GetLocalValue<T>(this IConfigurationService configurationService, string key, T defaultValue = default) =>
            configurationService.GetValue(ConfigurationContainer.Local, key, defaultValue);

        public static void SetLocalValue(this IConfigurationService configurationService, string key, object value) =>
            configurationService.SetValue(ConfigurationContainer.Local, key, value);

        public static bool IsRoamingValueAvailable(this IConfigurationService configurationService, string key) =>
            configurationService.IsValueAvailable(ConfigurationContainer.Roaming, key);
    }

    /// <summary>
    /// Keeps values as invariant strings in configuration.xml: the roaming one under the application data folder
    /// (<see cref="Catel.IO.Path.GetApplicationDataDirectory()"/>), the local one under the local application data folder.
    /// </summary>
    public class ConfigurationService : IConfigurationService
    {
        private readonly object _lock = new object();
        private readonly Dictionary<ConfigurationContainer, Dictionary<string, string>> _values = new Dictionary<ConfigurationContainer, Dictionary<string, string>>();

        public event EventHandler<ConfigurationChangedEventArgs> ConfigurationChanged;

        public T GetValue<T>(ConfigurationContainer container, string key, T defaultValue = default)
        {
            lock (_lock)
            {
                if (!GetValues(container).TryGetValue(key, out var text))
                {
                    return defaultValue;
                }

                var type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                try
                {
                    if (type == typeof(string)) return (T)(object)text;
                    if (type.IsEnum) return (T)Enum.Parse(type, text);
                    if (type == typeof(TimeSpan)) return (T)(object)TimeSpan.Parse(text, CultureInfo.InvariantCulture);
                    if (type == typeof(Guid)) return (T)(object)Guid.Parse(text);
                    return (T)Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
                }
                catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
                {
                    return defaultValue;
                }
            }
        }

        public void SetValue(ConfigurationContainer container, string key, object value)
        {
            var text = value is IFormattable formattable ? formattable.ToString(null, CultureInfo.InvariantCulture) : value?.ToString();
            lock (_lock)
            {
                var values = GetValues(container);
                if (values.TryGetValue(key, out var existing) && existing == text)
                {
                    return;
                }

                values[key] = text;
                var file = GetFileName(container);
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
                new XElement("configuration", values.Select(v => new XElement("add", new XAttribute("key", v.Key), new XAttribute("value", v.Value ?? string.Empty)))).Save(file);
            }

            ConfigurationChanged?.Invoke(this, new ConfigurationChangedEventArgs(key, value, container));
        }

        public bool IsValueAvailable(ConfigurationContainer container, string key)
        {
            lock (_lock)
            {
                return GetValues(container).ContainsKey(key);
            }
        }

        protected virtual string GetFileName(ConfigurationContainer container) =>
            System.IO.Path.Combine(container == ConfigurationContainer.Roaming
                ? Catel.IO.Path.GetApplicationDataDirectory()
                : Catel.IO.Path.GetApplicationDataDirectory(Catel.IO.ApplicationDataTarget.UserLocal), "configuration.xml");

        private Dictionary<string, string> GetValues(ConfigurationContainer container)
        {
            if (!_values.TryGetValue(container, out var values))
            {
                values = new Dictionary<string, string>();
                var file = GetFileName(container);
                if (File.Exists(file))
                {
                    foreach (var element in XElement.Load(file).Elements("add"))
                    {
                        values[(string)element.Attribute("key")] = (string)element.Attribute("value");
                    }
                }

                _values[container] = values;
            }

            return values;
        }
    }
}
