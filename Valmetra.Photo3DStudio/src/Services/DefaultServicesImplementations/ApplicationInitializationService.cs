/*
 * Drives application startup through three Orchestra hooks. The earliest hook maps interfaces to
 * implementations in the container. The pre-shell hook resolves those services to apply
 * migrations, set the culture, configure cameras, start the project and device services and check
 * the installed license. The post-shell hook repeats the license check and creates the
 * keyboard-bound commands. The hooks depend on this order, because the pre-shell step resolves
 * types that RegisterServices has registered.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using Catel.IoC;
using Catel.MVVM;
using Catel.Runtime.Serialization.Xml;
using Catel.Services;
using Orchestra;
using Orchestra.Services;
using Valmetra.Photo3DStudio.Activation.ViewModels;
using Valmetra.Photo3DStudio.CameraControl.Services;
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
using Valmetra.Photo3DStudio.Common;
using static Valmetra.Photo3DStudio.Core.Commands.Commands;
using Valmetra.Photo3DStudio.Core.Models;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.Import.Models;
using Valmetra.Photo3DStudio.ImageProcessing.Models;
using Valmetra.Photo3DStudio.Services.BackgroundProcesses;
using Valmetra.Photo3DStudio.Services.Export.Interfaces;
using Valmetra.Photo3DStudio.Services.ImageProcessing.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Localization;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using ApplicationCommands = Valmetra.Photo3DStudio.Core.Commands.Commands.Application;
using ImageProcessingCommands = Valmetra.Photo3DStudio.Core.Commands.Commands.ImageProcessing;

namespace Valmetra.Photo3DStudio.Services.DefaultServicesImplementations
{
    /// <summary>
    /// Each override awaits the base implementation first and then adds its own steps, so the
    /// framework's own startup work always runs before this class's.
    /// </summary>
    internal sealed class ApplicationInitializationService : ApplicationInitializationServiceBase
    {
        /// <summary>
        /// Used only by InitializeCommands to create the shortcut-bound commands.
        /// </summary>
        private readonly ICommandManager _commandManager;
        /// <summary>
        /// Both registers types in RegisterServices and resolves them in the later hooks, so
        /// registration and lookup go through the same container.
        /// </summary>
        private readonly IServiceLocator _serviceLocator;

        public ApplicationInitializationService(ICommandManager commandManager, IServiceLocator serviceLocator)
        {
            _commandManager = commandManager;
            _serviceLocator = serviceLocator;
        }

        /// <summary>
        /// Runs first of the three hooks, so every mapping exists before
        /// InitializeBeforeCreatingShellAsync resolves it.
        /// </summary>
        public override async Task InitializeBeforeShowingSplashScreenAsync()
        {
            await base.InitializeBeforeShowingSplashScreenAsync();

            RegisterServices();
        }

        /// <summary>
        /// Migrations finish before the project manager initializes, and the culture is set before
        /// the license dialogs and the shell are shown. The license check comes last, after all
        /// services below are running.
        /// </summary>
        public override async Task InitializeBeforeCreatingShellAsync()
        {
            await base.InitializeBeforeCreatingShellAsync();

            // Awaited to completion, so the migrations are done before the project manager is
            // initialized further down.
            await _serviceLocator.ResolveType<IMigrationsService>().ApplyMigrations();
            var languageService = _serviceLocator.ResolveType<ILanguageService>();
            var applicationConfigurationProviderService = _serviceLocator.ResolveType<IApplicationConfigurationProviderService>();
            // The initial culture comes from the stored configuration.
            languageService.PreferredCulture = applicationConfigurationProviderService.Configuration.Application.PreferredCulture;
            // Keeps the language service in step with later configuration saves. The handler sets
            // only PreferredCulture, not the thread cultures assigned below.
            applicationConfigurationProviderService.ConfigurationSaved += (sender) => { languageService.PreferredCulture = applicationConfigurationProviderService.Configuration.Application.PreferredCulture; };
            // Both the formatting culture and the UI resource culture of the startup thread follow
            // the preferred culture, so number and date formats and translated text agree.
            Thread.CurrentThread.CurrentCulture = languageService.PreferredCulture;
            Thread.CurrentThread.CurrentUICulture = languageService.PreferredCulture;

            // When discovery is off, camera setup is skipped entirely and the camera manager is
            // not resolved here.
            if (applicationConfigurationProviderService.Configuration.Application.IsCameraDiscoveryEnabled)
            {
                var cameraManager = _serviceLocator.ResolveType<ICameraManagerService>();
                // These settings are pushed before the two Reload calls, so the reloaded wrappers
                // see the chosen save mode and wrapper choice. ReloadEdsdk also receives the
                // configured SDK version.
                cameraManager.SaveMedia = applicationConfigurationProviderService.Configuration.Application.CameraSaveMedia;
                cameraManager.IsUsingLegacyCanonWrapper = applicationConfigurationProviderService.Configuration.Application.IsUsingLegacyCanonWrapper;
                cameraManager.ReloadEdsdk(applicationConfigurationProviderService.Configuration.Application.CanonEdsdkVersion);
                cameraManager.ReloadNikon();
            }

            // Listening starts before InitializeAsync, so the cleaner is already attached when the
            // project manager initializes.
            _serviceLocator.ResolveType<IProjectCleanerService>().StartListenProjectManager();
            var projectManager = _serviceLocator.ResolveType<Orc.ProjectManagement.IProjectManager>();
            await projectManager.InitializeAsync();

            // Runs after the project manager has finished initializing.
            _serviceLocator.ResolveType<IPhotoSetContentManagerService>().CleanUnrelatedProjectFiles();

            // The resolved instances are discarded. Resolving only constructs them now (as shared
            // instances under Catel's default singleton registration), so whatever their
            // constructors set up starts at startup rather than on first use.
            _serviceLocator.ResolveType<ITurntableControlStateManager>();
            _serviceLocator.ResolveType<ICraneControlStateManager>();

            // Device monitoring starts after the turntable and crane state managers already exist.
            _serviceLocator.ResolveType<IValmetraDevicesManagerService>().StartMonitoringDevices();

            // Resolved only to create the watcher now; the result is not kept.
            _serviceLocator.ResolveType<IProjectFilesWatcherService>();

            // Unlike the culture, which follows saves, the camera save mode follows each property
            // change immediately. The handler is attached even when camera discovery is disabled.
            applicationConfigurationProviderService.Configuration.Application.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(applicationConfigurationProviderService.Configuration.Application.CameraSaveMedia))
                {
                    // Resolves again because cameraManager exists only inside the discovery block.
                    // If that block was skipped, this is the first time the camera manager is
                    // resolved.
                    _serviceLocator.ResolveType<ICameraManagerService>().SaveMedia = applicationConfigurationProviderService.Configuration.Application.CameraSaveMedia;
                }
            };


            var softwareActivationService = _serviceLocator.ResolveType<ISoftwareActivationService>();
            var uiVisualizerService = _serviceLocator.ResolveType<IUIVisualizerService>();
            // Each recoverable status runs its dialog and then jumps into the Valid/Expired steps,
            // so every path that does not throw ends with the same exit check and license update.
            // For example, Invalid clears the stored license, shows the wizard, then runs
            // ExitApplicationIfNoLicenseLoaded and UpdateInstalledLicenseAsync.
            switch (await softwareActivationService.LoadInstalledLicenseAsync())
            {
                case LicenseStatus.Missing:
                    await uiVisualizerService.ShowDialogAsync<ActivationWizardViewModel>();
                    goto case LicenseStatus.Valid;

                case LicenseStatus.Invalid:
                    await softwareActivationService.ClearLicenseAsync();
                    await uiVisualizerService.ShowDialogAsync<ActivationWizardViewModel>();
                    goto case LicenseStatus.Valid;

                case LicenseStatus.ConversionFailed:
                    // HasValue is true for both a true and a false dialog result. Any result
                    // therefore clears the license and shows the wizard; only a null result skips
                    // straight to the shared steps.
                    var result = await uiVisualizerService.ShowDialogAsync<ActivationErrorViewModel>();
                    if (result.HasValue)
                    {
                        await softwareActivationService.ClearLicenseAsync();
                        await uiVisualizerService.ShowDialogAsync<ActivationWizardViewModel>();
                    }

                    goto case LicenseStatus.Valid;

                case LicenseStatus.Legacy:
                    // LoadInstalledLicenseAsync is not expected to return Legacy here, and this
                    // case throws with the parameter name status.
                    throw new ArgumentOutOfRangeException("status",
                        "Outdated status is not expected here");

                case LicenseStatus.Valid:
                // Expired takes the same path as Valid: no dialog, only the exit check and the
                // license update.
                case LicenseStatus.Expired:
                    softwareActivationService.ExitApplicationIfNoLicenseLoaded();
                    await softwareActivationService.UpdateInstalledLicenseAsync();
                    break;

                // Any value outside the listed statuses throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


        /// <summary>
        /// Repeats the license exit check once the shell is visible, then creates the commands, so
        /// command creation comes after that check.
        /// </summary>
        public override async Task InitializeAfterShowingShellAsync()
        {
            await base.InitializeAfterShowingShellAsync();

            _serviceLocator.ResolveType<ISoftwareActivationService>().ExitApplicationIfNoLicenseLoaded();
            InitializeCommands();
        }

        /// <summary>
        /// This empty override does not call the base, so no logging setup runs from this hook.
        /// </summary>
        protected override void InitializeLogging()
        {
        }

        /// <summary>
        /// Each call passes the type that holds the command constants together with the member
        /// name. Catel reads the command name and its default key gesture from that type and
        /// registers the command in the command manager. The calls are grouped by container type:
        /// application, photo shooting, image processing and photo set actions.
        /// </summary>
        private void InitializeCommands()
        {
            _commandManager.CreateCommandWithGesture(typeof(ApplicationCommands), nameof(ApplicationCommands.Exit));
            _commandManager.CreateCommandWithGesture(typeof(ApplicationCommands), nameof(ApplicationCommands.ImportProject));
            _commandManager.CreateCommandWithGesture(typeof(ApplicationCommands), nameof(ApplicationCommands.NewPhotoSetProject));
            _commandManager.CreateCommandWithGesture(typeof(ApplicationCommands), nameof(ApplicationCommands.NewVideoProject));
            _commandManager.CreateCommandWithGesture(typeof(ApplicationCommands), nameof(ApplicationCommands.CloseProject));
            _commandManager.CreateCommandWithGesture(typeof(ApplicationCommands), nameof(ApplicationCommands.OpenSettings));

            _commandManager.CreateCommandWithGesture(typeof(PhotoShooting), nameof(PhotoShooting.Start));
            _commandManager.CreateCommandWithGesture(typeof(PhotoShooting), nameof(PhotoShooting.SingleShoot));
            _commandManager.CreateCommandWithGesture(typeof(PhotoShooting), nameof(PhotoShooting.ReshootFrame));

            _commandManager.CreateCommandWithGesture(typeof(ImageProcessingCommands), nameof(ImageProcessingCommands.Undo));
            _commandManager.CreateCommandWithGesture(typeof(ImageProcessingCommands), nameof(ImageProcessingCommands.ReverseOrder));
            _commandManager.CreateCommandWithGesture(typeof(ImageProcessingCommands), nameof(ImageProcessingCommands.SetFirstImage));
            _commandManager.CreateCommandWithGesture(typeof(ImageProcessingCommands), nameof(ImageProcessingCommands.RestoreOriginals));
            _commandManager.CreateCommandWithGesture(typeof(ImageProcessingCommands), nameof(ImageProcessingCommands.BrightnessContrast));
            _commandManager.CreateCommandWithGesture(typeof(ImageProcessingCommands), nameof(ImageProcessingCommands.Sharpening));
            _commandManager.CreateCommandWithGesture(typeof(ImageProcessingCommands), nameof(ImageProcessingCommands.ColorLevels));
            _commandManager.CreateCommandWithGesture(typeof(ImageProcessingCommands), nameof(ImageProcessingCommands.Crop));
            _commandManager.CreateCommandWithGesture(typeof(ImageProcessingCommands), nameof(ImageProcessingCommands.Watermark));

            _commandManager.CreateCommandWithGesture(typeof(PhotoSetActions), nameof(PhotoSetActions.DeleteFrame));
        }

        /// <summary>
        /// Mostly maps interfaces to implementation types. The serialization configuration and the
        /// language service are registered as ready-made instances instead.
        /// </summary>
        private void RegisterServices()
        {
            // XML serializer for Catel serialization, configured by the instance registered below.
            _serviceLocator.RegisterType<Catel.Runtime.Serialization.ISerializer, Catel.Runtime.Serialization.Xml.XmlSerializer>();

            // The invariant culture makes numbers and dates serialize the same way whatever the
            // user's culture, so files save and load alike across locales. Async must be true on
            // the reader and writer settings for the XmlReader and XmlWriter async methods to be
            // usable. Indent makes the written XML readable.
            _serviceLocator.RegisterInstance<Catel.Runtime.Serialization.ISerializationConfiguration>(
                new XmlSerializationConfiguration()
                {
                    Culture = CultureInfo.InvariantCulture,
                    ReaderSettings = new XmlReaderSettings()
                    {
                        Async = true,
                    },
                    WriterSettings = new XmlWriterSettings()
                    {
                        Indent = true,
                        Async = true,
                    }
                });

            // Built through the type factory so its constructor dependencies come from the
            // container. It is then registered as one instance under both interfaces, so code
            // using ILanguageService and code using ILanguageServiceExtended share the same object
            // and culture.
            var languageService = this.GetTypeFactory().CreateInstanceWithParametersAndAutoCompletion<NGettextLanguageService>();
            _serviceLocator.RegisterInstance<ILanguageService>(languageService);
            _serviceLocator.RegisterInstance<ILanguageServiceExtended>(languageService);
            _serviceLocator.RegisterType<IExportProfileLocalizedNameProvider, ExportProfileLocalizedNameProvider>();
            _serviceLocator.RegisterType<IApplicationConfigurationProviderService, ApplicationConfigurationProviderService>();
            _serviceLocator.RegisterType<IBackgroundProcessManagerService, BackgroundProcessManagerService>();

            #region Application

            _serviceLocator.RegisterType<IApplicationUpdateService, ApplicationUpdateService>();
            _serviceLocator.RegisterType<ISoftwareActivationService, SoftwareActivationService>();

            #endregion

            #region ProjectsManager

            _serviceLocator.RegisterType<IProjectsLocationProviderService, ProjectsLocationProviderService>();
            // Initializer, reader, writer, configuration and validator implementations for the
            // Orc.ProjectManagement library, whose IProjectManager is initialized in the pre-shell
            // hook.
            _serviceLocator.RegisterType<Orc.ProjectManagement.IProjectInitializer, ProjectInitializerService>();
            _serviceLocator.RegisterType<Orc.ProjectManagement.IProjectReader, ProjectReaderService>();
            _serviceLocator.RegisterType<Orc.ProjectManagement.IProjectWriter, ProjectWriterService>();
            _serviceLocator.RegisterType<Orc.ProjectManagement.IProjectManagementConfigurationService, Orc.ProjectManagement.MdiProjectManagementConfigurationService>();
            // Resolved first in the pre-shell hook to apply migrations.
            _serviceLocator.RegisterType<IMigrationsService, MigrationsService>();
            _serviceLocator.RegisterType<Orc.ProjectManagement.IProjectValidator, ProjectValidatorService>();
            _serviceLocator.RegisterType<IProjectCleanerService, ProjectCleanerService>();
            _serviceLocator.RegisterType<IProjectSettingsSynchronizerService, ProjectSettingsSynchronizerService>();
            _serviceLocator.RegisterType<IProjectFilesWatcherService, ProjectFilesWatcherService>();
            _serviceLocator.RegisterType<IProjectsSavePointService, ProjectsSavePointService>();

            #endregion

            #region PhotoSet

            _serviceLocator.RegisterType<IFileNamesParserService, FileNamesParserService>();
            _serviceLocator.RegisterType<IProjectTitleGeneratorService, ProjectTitleGeneratorService>();
            _serviceLocator.RegisterType<IPhotoSetContentManagerService, PhotoSetContentManagerService>();

            _serviceLocator.RegisterType<IProjectFactoryService, ProjectFactoryService>();

            #endregion

            #region PhotoSetPreview

            _serviceLocator.RegisterType<IPhotoSetPreviewManagerService, PhotoSetPreviewManagerService>();

            _serviceLocator.RegisterType<IWatermarkCacheService, WatermarkCacheService>();
            _serviceLocator.RegisterType<IColorLevelsColorPickerService, ColorLevelsColorPickerService>();

            #endregion

            #region DevicesDiscovery

            _serviceLocator.RegisterType<IValmetraDevicesManagerService, ValmetraDevicesManagerService>();

            #endregion

            #region CameraControl

            // Resolved in the pre-shell hook only when camera discovery is enabled, or later by
            // the CameraSaveMedia change handler.
            _serviceLocator.RegisterType<ICameraManagerService, CameraManagerService>();

            #endregion

            #region TurntableControl

            _serviceLocator.RegisterType<ITurntableControlStateManager, TurntableControlStateManager>();
            _serviceLocator.RegisterType<ITurntableControlStateManager, TurntableControlStateManager>();
            _serviceLocator.RegisterType<ILightsControlService, LightsControlService>();

            #endregion

            #region CraneControl

            _serviceLocator.RegisterType<ICraneControlStateManager, CraneControlStateManager>();

            #endregion

            #region LiveView

            _serviceLocator.RegisterType<ILiveViewMediatorService, LiveViewMediatorService>();

            #endregion

            #region RibbonBackstage

            _serviceLocator.RegisterType<IRibbonBackstageControlService, RibbonBackstageControlService>();

            #endregion

            #region ImageProcessing

            _serviceLocator.RegisterType<IImageProcessingService, ImageProcessing.ImageProcessingService>();

            #endregion

            #region KeyboardControl

            _serviceLocator.RegisterType<IKeyboardControlService, KeyboardControlService>();

            #endregion

            #region Export

            _serviceLocator.RegisterType<IExportBackgroundProcessFactoryService, Export.ExportBackgroundProcessFactoryService>();
            _serviceLocator.RegisterType<IExportBackgroundProcessRunnerService, Export.ExportBackgroundProcessRunnerService>();
            _serviceLocator.RegisterType<IExportImageNameTemplateModelFactory, Export.ExportImageNameTemplateModelFactory>();
            _serviceLocator.RegisterType<IExportProfileFactoryService, Export.ExportProfileFactoryService>();

            #endregion

            #region UpdateService

            _serviceLocator.RegisterType<IProductCodeProviderService, ProductCodeProviderService>();

            #endregion

            #region Background processes factories

            // Factories are registered under their own types, with no interface, so callers
            // resolve them by concrete type.
            _serviceLocator.RegisterType<ImportProjectBackgroundProcess.Factory>();
            _serviceLocator.RegisterType<PhotoShootingBackgroundProcess.Factory>();
            _serviceLocator.RegisterType<ContinuousPhotoShootingBackgroundProcess.Factory>();
            _serviceLocator.RegisterType<VideoRecordingBackgroundProcess.Factory>();
            _serviceLocator.RegisterType<ReshootFrameBackgroundProcess.Factory>();
            _serviceLocator.RegisterType<ApplicationUpdateBackgroundProcess.Factory>();
            _serviceLocator.RegisterType<RegeneratePreviewsBackgroundProcess.Factory>();

            #endregion

            _serviceLocator.RegisterType<INotificationService, NotificationService>();
            _serviceLocator.RegisterType<ICameraOrderingService, CameraOrderingService>();

            _serviceLocator.RegisterType<ILiveViewAggregatorService, LiveViewAggregatorService>();
        }
    }
}
