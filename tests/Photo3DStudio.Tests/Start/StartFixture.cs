using System;
using System.Runtime.CompilerServices;
using Catel.Configuration;
using Catel.IoC;
using Catel.MVVM;
using Catel.Services;
using Orc.ProjectManagement;
using Orchestra.Services;
using Valmetra.Photo3DStudio.Configuration.ViewModels;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Xunit;

namespace Photo3DStudio.Tests.Start
{
    /// <summary>
    /// Runs the program's start-up hooks once, as Orchestra's shell service does, with the services
    /// the program registers when its assembly loads, on the shared program host. Since no WPF or
    /// device runs here, the fake devices manager of DeviceDiscovery stands in for the device search, and while
    /// the start runs the view model factory records the dialog asked for and stops the start there.
    /// The start sees an installation of an older version, with no licence and camera discovery off,
    /// and a video project left open.
    /// </summary>
    public sealed class StartFixture : IDisposable
    {
        public StartFixture()
        {
            ProgramHost.Resolve<IMessageService>();
            RuntimeHelpers.RunModuleConstructor(typeof(SettingsViewModel).Module.ModuleHandle);
            var serviceLocator = ServiceLocator.Default;
            Hooks = serviceLocator.ResolveType<IApplicationInitializationService>();
            Hooks.InitializeBeforeShowingSplashScreenAsync().GetAwaiter().GetResult();

            serviceLocator.RegisterType<IValmetraDevicesManagerService, ValmetraFakeDevicesManagerService>();
            serviceLocator.ResolveType<ISoftwareActivationService>().ClearLicenseAsync().GetAwaiter().GetResult();
            var provider = serviceLocator.ResolveType<IApplicationConfigurationProviderService>();
            provider.Configuration.Application.IsCameraDiscoveryEnabled = false;
            provider.SaveChanges();
            var configuration = serviceLocator.ResolveType<IConfigurationService>();
            configuration.SetRoamingValue("SolutionVersion", "1.17.4");
            configuration.SetRoamingValue("Filters.WatermarkPositionLeft", 0.5);
            VideoProject = serviceLocator.ResolveType<IProjectFactoryService>().InitializeNewEmptyVideoProjectAsync().GetAwaiter().GetResult();

            var viewModelFactory = serviceLocator.ResolveType<IViewModelFactory>();
            serviceLocator.RegisterInstance<IViewModelFactory>(Dialogs);
            StartError = Record.ExceptionAsync(() => Hooks.InitializeBeforeCreatingShellAsync()).GetAwaiter().GetResult();
            serviceLocator.RegisterInstance(viewModelFactory);
        }

        public IApplicationInitializationService Hooks { get; }

        public DialogRecorder Dialogs { get; } = new DialogRecorder();

        public Exception StartError { get; }

        public Project VideoProject { get; }

        /// <summary>
        /// The other program tests share the project manager: the cleaner and the file watcher that
        /// the start set on it stop here.
        /// </summary>
        public void Dispose()
        {
            ProgramHost.Resolve<IProjectManager>().CloseAsync(VideoProject).GetAwaiter().GetResult();
            ProgramHost.Resolve<IProjectCleanerService>().StopListenProjectManager();
            ProgramHost.Resolve<IProjectFilesWatcherService>().Dispose();
        }

        public T Create<T>(params object[] parameters) => ServiceLocator.Default.ResolveType<ITypeFactory>().CreateInstanceWithParametersAndAutoCompletion<T>(parameters);
    }

    /// <summary>Test helper: records the view model of the dialog asked for and stops the caller there.</summary>
    public sealed class DialogRecorder : IViewModelFactory
    {
        public Type LastDialog { get; private set; }

        public IViewModel CreateViewModel(Type viewModelType, object dataContext, object tag = null)
        {
            LastDialog = viewModelType;
            throw new DialogRequestedException(viewModelType);
        }
    }

    public sealed class DialogRequestedException : Exception
    {
        public DialogRequestedException(Type viewModelType)
            : base(viewModelType.Name)
        {
        }
    }
}
