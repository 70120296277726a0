using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Catel.Configuration;
using Catel.IoC;
using Catel.MVVM;
using Catel.Services;
using Orchestra.Services;
using Valmetra.Photo3DStudio.Configuration.ViewModels;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Xunit;

namespace Photo3DStudio.Tests.Start
{
    /// <summary>
    /// Runs the program's start-up hooks once, as Orchestra's shell service does, with the services
    /// the program registers on load, in an application data folder of its own. Two replacements,
    /// since no WPF or device runs here: the fake devices manager of 009 (no serial or UDP scan), a
    /// dialog service that records the dialog asked for and stops the start there, and a dispatcher
    /// that runs calls in place.
    /// </summary>
    public sealed class StartFixture
    {
        public const string OldSolutionVersion = "1.9.0";

        public StartFixture()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "p3d-start-" + Guid.NewGuid().ToString("N")));

            // Loading the program's assembly registers its start-up services, as at the program's start.
            RuntimeHelpers.RunModuleConstructor(typeof(SettingsViewModel).Module.ModuleHandle);
            var serviceLocator = ServiceLocator.Default;
            Hooks = serviceLocator.ResolveType<IApplicationInitializationService>();
            Hooks.InitializeBeforeShowingSplashScreenAsync().GetAwaiter().GetResult();

            serviceLocator.RegisterType<IValmetraDevicesManagerService, ValmetraFakeDevicesManagerService>();
            serviceLocator.RegisterInstance<IUIVisualizerService>(Dialogs);
            serviceLocator.RegisterType<IDispatcherService, InlineDispatcher>();

            // An older installation, with camera discovery off (no camera SDK here).
            serviceLocator.ResolveType<IConfigurationService>().SetRoamingValue("SolutionVersion", OldSolutionVersion);
            var configuration = serviceLocator.ResolveType<IApplicationConfigurationProviderService>();
            configuration.Configuration.Application.IsCameraDiscoveryEnabled = false;
            configuration.SaveChanges();

            StartError = Record.ExceptionAsync(() => Hooks.InitializeBeforeCreatingShellAsync()).GetAwaiter().GetResult();
        }

        public IApplicationInitializationService Hooks { get; }

        public DialogRecorder Dialogs { get; } = new DialogRecorder();

        public Exception StartError { get; }

        public T Resolve<T>() => ServiceLocator.Default.ResolveType<T>();

        public T Create<T>(params object[] parameters) => ServiceLocator.Default.ResolveType<ITypeFactory>().CreateInstanceWithParametersAndAutoCompletion<T>(parameters);
    }

    /// <summary>Test helper: records each dialog asked for and stops the caller there.</summary>
    public sealed class DialogRecorder : IUIVisualizerService
    {
        public Type LastDialog { get; private set; }

        public Task<bool?> ShowAsync(IViewModel viewModel, EventHandler<UICompletedEventArgs> completedProc = null) => ShowDialogAsync(viewModel, completedProc);

        public Task<bool?> ShowDialogAsync(IViewModel viewModel, EventHandler<UICompletedEventArgs> completedProc = null)
        {
            LastDialog = viewModel.GetType();
            throw new DialogRequestedException(LastDialog);
        }

        public void Register(Type viewModelType, Type windowType, bool throwExceptionIfExists = true)
        {
        }
    }

    /// <summary>Test helper: runs dispatched calls in place (no WPF dispatcher here).</summary>
    public sealed class InlineDispatcher : IDispatcherService
    {
        public void Invoke(Action action, bool onlyInvokeWhenNoAccess = true) => action();

        public void BeginInvoke(Action action, bool onlyBeginInvokeWhenNoAccess = true) => action();

        public Task InvokeAsync(Action action)
        {
            action();
            return Task.CompletedTask;
        }

        public Task<T> InvokeAsync<T>(Func<T> func) => Task.FromResult(func());

        public Task InvokeTaskAsync(Func<Task> func) => func();

        public Task<T> InvokeTaskAsync<T>(Func<Task<T>> func) => func();
    }

    public sealed class DialogRequestedException : Exception
    {
        public DialogRequestedException(Type viewModelType)
            : base(viewModelType.Name)
        {
        }
    }

    [CollectionDefinition(Name)]
    public sealed class StartCollection : ICollectionFixture<StartFixture>
    {
        public const string Name = "Program start";
    }
}
