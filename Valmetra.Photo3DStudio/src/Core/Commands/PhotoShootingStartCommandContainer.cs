/*
 * Implements the command that starts a full photo shooting session with the turntable. It first
 * prepares the target photo set according to the configured shooting strategy, either emptying the
 * active project's set or creating a new project from the active project's settings. It then
 * starts the background process matching the project's shooting type and waits for that process's
 * task to finish. Device disconnects and turntable failures are logged and reported with localized
 * messages. Other failures, except cancellation, are reported, and a project created for this run
 * is closed. CanExecute requires a photo-set project, a turntable able to enter shooting state,
 * and cameras able to as well when any exist.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Catel.MVVM;
using Catel.Services;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
using Valmetra.Photo3DStudio.Configuration.Models;
using Valmetra.Photo3DStudio.Core.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;

using Serilog;

using Project = Valmetra.Photo3DStudio.Core.ProjectManagement.Models.Project;
using TurntableOperationFailedException = Valmetra.Photo3DStudio.TurntableControl.Exceptions.TurntableOperationFailedException;

namespace Valmetra.Photo3DStudio.Core.Commands
{
    internal class PhotoShootingStartCommandContainer : CommandContainerBase
    {
        private readonly ITurntableControlStateManager _tableControl;
        private readonly ICameraManagerService _cameraManagerService;
        private readonly IProjectManager _projectManager;
        private readonly PhotoShootingBackgroundProcess.Factory _photoShootingBackgroundProcessFactory;
        private readonly ContinuousPhotoShootingBackgroundProcess.Factory _continuousPhotoShootingBackgroundProcessFactory;
        private readonly VideoRecordingBackgroundProcess.Factory _videoRecordingBackgroundProcessFactory;
        private readonly IMessageService _messageService;
        private readonly IProjectFactoryService _projectFactoryService;
        private readonly IPhotoSetContentManagerService _photoSetContentManagerService;
        private readonly ILanguageService _languageService;
        private readonly IApplicationConfigurationProviderService _applicationConfigurationProviderService;

        public PhotoShootingStartCommandContainer(
            ICommandManager commandManager,
            ITurntableControlStateManager tableControl,
            ICameraManagerService cameraManagerService,
            IProjectManager projectManager,
            PhotoShootingBackgroundProcess.Factory photoShootingBackgroundProcessFactory,
            ContinuousPhotoShootingBackgroundProcess.Factory continuousPhotoShootingBackgroundProcessFactory,
            VideoRecordingBackgroundProcess.Factory videoRecordingBackgroundProcessFactory,
            IMessageService messageService,
            IProjectFactoryService projectFactoryService,
            IPhotoSetContentManagerService photoSetContentManagerService,
            ILanguageService languageService,
            IApplicationConfigurationProviderService applicationConfigurationProviderService)
            : base("PhotoShooting.Start", commandManager)
        {
            _tableControl = tableControl;
            _cameraManagerService = cameraManagerService;
            _projectManager = projectManager;
            _photoShootingBackgroundProcessFactory = photoShootingBackgroundProcessFactory;
            _continuousPhotoShootingBackgroundProcessFactory = continuousPhotoShootingBackgroundProcessFactory;
            _videoRecordingBackgroundProcessFactory = videoRecordingBackgroundProcessFactory;
            _messageService = messageService;
            _projectFactoryService = projectFactoryService;
            _photoSetContentManagerService = photoSetContentManagerService;
            _languageService = languageService;
            _applicationConfigurationProviderService = applicationConfigurationProviderService;
        }

        protected override bool CanExecute(object parameter)
        {
            // True only when an active project exists, is a Project and holds a PhotoSet; any null
            // along the chain gives false.
            var isPhotoSetProject = (_projectManager?.ActiveProject as Project)?.ProjectContent is PhotoSet;
            var cameras = _cameraManagerService?.Cameras.Items.ToArray();

            if (cameras == null) return false;
            // Zero cameras count as ready, so the command can run with the turntable alone; with
            // cameras present, every one must be able to enter the shooting state.
            var camerasCanEnterShooting = cameras.Length == 0 || cameras.All(c => c.CanEnterPhotoShootingState());
            // A missing turntable manager yields false through the ?? operator.
            var hasTurntable = _tableControl?.CanEnterPhotoShootingState() ?? false;

            return isPhotoSetProject && hasTurntable && camerasCanEnterShooting;
        }

        protected override async Task ExecuteAsync(object parameter)
        {
            // Held outside try so the general catch can close a project created before the
            // failure.
            Project newProject = null;

            try
            {
                var project = (Project)_projectManager.ActiveProject;
                var photoSet = (PhotoSet)project.ProjectContent;

                switch (_applicationConfigurationProviderService.Configuration.ProjectManagement.PhotoShootingStrategy)
                {
                    case PhotoShootingStrategy.ReplaceContentOfActiveProject:
                        // Under this strategy the photo set is always emptied before shooting; no
                        // append setting is consulted here.
                        await _photoSetContentManagerService.RemoveAllImagesAsync(photoSet);
                        break;

                    case PhotoShootingStrategy.CreateNewProjectCloneSettings:
                        // The new project's photo set becomes the target, while project still
                        // refers to the originally active project.
                        newProject = await _projectFactoryService.InitializeNewEmptyPhotoSetProjectWithSettingsAsync(project.Settings, null);

                        photoSet = (PhotoSet)newProject.ProjectContent;
                        
                        break;

                    default:
                        // An unknown strategy throws and is handled by the general catch.
                        throw new ArgumentOutOfRangeException();
                }

                // The shooting type is read from the original active project's settings, also
                // under the new-project strategy.
                var shootingType = project.Settings.GetSettingsGroup<PhotoShootingSettingsGroup>().ShootingType;

                switch (shootingType)
                {
                    case PhotoShootingType.Standard:
                        // Awaiting the process Task keeps the command running until shooting ends,
                        // so a fault in the process reaches the catches below.
                        await _photoShootingBackgroundProcessFactory.StartNew(photoSet).Task;
                        break;

                    case PhotoShootingType.Video:
                        await _videoRecordingBackgroundProcessFactory.StartNew(photoSet).Task;
                        break;

                    case PhotoShootingType.Continuous:
                        await _continuousPhotoShootingBackgroundProcessFactory.StartNew(photoSet).Task;
                        break;

                    default:
                        // An unknown shooting type throws and is handled by the general catch.
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (ObjectDisposedException ex)
            {
                // This catch and the turntable catch below only log and show a message; neither
                // closes a project created by this run.
                Log.Error(ex, "Failed to perform photo shooting, device API was disposed");
                await _messageService.ShowErrorAsync(_languageService.GetString("Device connection lost."), _languageService.GetString("Device connection error"));
            }
            catch (TurntableOperationFailedException ex)
            {
                Log.Error(ex, "Failed to perform photo shooting due to turntable error");
                await _messageService.ShowErrorAsync(_languageService.GetString("Turntable operation failed."), string.Empty);
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                // The filter leaves OperationCanceledException uncaught, so a cancelled session
                // propagates out of ExecuteAsync without an error dialog or project closing.
                Log.Error(ex, "Failed to perform photo shooting");
                await _messageService.ShowErrorAsync(ex);

                // Local helper used only when closing the new project itself fails; it logs and
                // shows that second error.
                async Task cleanup(Exception e)
                {
                    Log.Error(e, "Unable to perform cleanup after unsuccessful photo shooting");
                    await _messageService.ShowErrorAsync(e);
                }

                try
                {
                    // newProject is non-null only when the new-project strategy created a project
                    // before the failure.
                    if (newProject != null)
                    {
                        await _projectManager.CloseAsync(newProject);
                    }
                }
                catch (Exception e)
                {
                    await cleanup(e);
                }
            }
        }
    }
}
