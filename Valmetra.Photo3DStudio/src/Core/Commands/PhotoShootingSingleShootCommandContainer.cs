/*
 * Implements the single-shot command, in which each camera in the camera manager takes one photo
 * concurrently. The returned image sets are imported into a photo set in camera ordering order,
 * and then all projects are saved. The configured shooting strategy picks the target: either the
 * active project's photo set, emptied first unless single photos are appended, or a new project
 * created with the active project's settings. Any failure disposes all cameras, closes a project
 * created during the run, and shows an error message chosen by exception type. CanExecute gates
 * the command on an active photo-set project and cameras ready to shoot.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Catel.MVVM;
using Catel.Services;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.CameraControl.Exceptions;
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
using Valmetra.Photo3DStudio.Configuration.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;

using Serilog;

namespace Valmetra.Photo3DStudio.Core.Commands
{
    internal class PhotoShootingSingleShootCommandContainer : CommandContainerBase
    {
        private readonly ICameraManagerService _cameraManagerService;
        private readonly IProjectManager _projectManager;
        private readonly IProjectFactoryService _projectFactoryService;
        private readonly IPhotoSetContentManagerService _photoSetContentManagerService;
        private readonly IMessageService _messageService;
        private readonly ILanguageService _languageService;
        private readonly IProjectsSavePointService _projectsSavePointService;
        private readonly ICameraOrderingService _cameraOrderingService;
        private readonly IApplicationConfigurationProviderService _applicationConfigurationProviderService;

        public PhotoShootingSingleShootCommandContainer(
            ICommandManager commandManager,
            ICameraManagerService cameraManagerService,
            IProjectManager projectManager,
            IProjectFactoryService projectFactoryService,
            IPhotoSetContentManagerService photoSetContentManagerService,
            IMessageService messageService,
            ILanguageService languageService,
            IApplicationConfigurationProviderService applicationConfigurationProviderService,
            IProjectsSavePointService projectsSavePointService,
            ICameraOrderingService cameraOrderingService)
            : base("PhotoShooting.SingleShoot", commandManager)
        {
            _cameraManagerService = cameraManagerService;
            _projectManager = projectManager;
            _projectFactoryService = projectFactoryService;
            _photoSetContentManagerService = photoSetContentManagerService;
            _messageService = messageService;
            _languageService = languageService;
            _applicationConfigurationProviderService = applicationConfigurationProviderService;
            _projectsSavePointService = projectsSavePointService;
            _cameraOrderingService = cameraOrderingService;
        }

        /// <summary>
        /// Returns false instead of throwing when the project manager, camera service, active
        /// project or its photo-set content is missing.
        /// </summary>
        protected override bool CanExecute(object parameter)
        {
            var project = _projectManager?.ActiveProject as Project;
            var photoSet = project?.ProjectContent as PhotoSet;
            var cameras = _cameraManagerService?.Cameras.Items.ToArray();

            if (cameras == null || photoSet == null) return false;
            if (cameras.Length == 0) return false;
            
            var photoShootingSettings = project.Settings.GetSettingsGroup<PhotoShootingSettingsGroup>();
            // When appending, a non-empty photo set must have one row per camera: with 3 cameras,
            // 0 or 3 rows allow the shot, while 2 rows disable it.
            if (photoShootingSettings.AppendSinglePhotos && photoSet.Rows.Count > 0 && photoSet.Rows.Count != cameras.Length) return false;
            // All would be true for an empty array, but the length check above already returned
            // false for zero cameras.
            return cameras.All(c => c.CanExecuteShootSinglePhoto());
        }

        protected override async Task ExecuteAsync(object parameter)
        {
            // Declared outside try so the cleanup function can close a project created by the
            // new-project strategy before the failure.
            Project newProject = null;

            // Local function shared by every catch below; it runs before the user-facing message
            // is shown.
            async Task cleanup(Exception ex)
            {
                Log.Error(ex, "Error during single shoot");
                // Cameras are disposed on every failure path, not only on a lost connection.
                _cameraManagerService.DisposeAllCameras();

                // A failure while closing is caught here so it is logged and shown instead of
                // escaping from the catch that called cleanup.
                try
                {
                    if (newProject != null)
                    {
                        await _projectManager.CloseAsync(newProject);
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, "Unable to perform cleanup after unsuccessful single shoot");
                    await _messageService.ShowErrorAsync(e);
                }
            }

            try
            {
                // Cameras are sorted by ordering id before shooting, and Task.WhenAll returns
                // results in array order, so results[i] belongs to the i-th camera in that order
                // whichever finishes first. A failed shot throws here, before any project is
                // created or any image imported.
                var results = await Task.WhenAll(_cameraManagerService.Cameras.Items.OrderBy(c => _cameraOrderingService.GetOrderingId(c)).ToArray().Select(c => c.ExecuteShootSinglePhoto()));
                var project = (Project) _projectManager.ActiveProject;
                var photoShootingSettings = project.Settings.GetSettingsGroup<PhotoShootingSettingsGroup>();

                PhotoSet photoSet;

                switch (_applicationConfigurationProviderService.Configuration.ProjectManagement.PhotoShootingStrategy)
                {
                    case PhotoShootingStrategy.ReplaceContentOfActiveProject:
                        photoSet = (PhotoSet) project.ProjectContent;

                        // Existing images are kept only when AppendSinglePhotos is set; otherwise
                        // the photo set is emptied before import.
                        if (photoShootingSettings.AppendSinglePhotos == false)
                        {
                            await _photoSetContentManagerService.RemoveAllImagesAsync(photoSet);
                        }

                        break;

                    case PhotoShootingStrategy.CreateNewProjectCloneSettings:
                        // The new project's own settings group replaces photoShootingSettings, so
                        // import follows the new project's settings.
                        newProject = await _projectFactoryService.InitializeNewEmptyPhotoSetProjectWithSettingsAsync(project.Settings, null);

                        photoSet = (PhotoSet)newProject.ProjectContent;
                        photoShootingSettings = newProject.Settings.GetSettingsGroup<PhotoShootingSettingsGroup>();

                        break;

                    default:
                        // An unknown strategy throws and goes through the general catch, which
                        // runs cleanup.
                        throw new ArgumentOutOfRangeException();
                }

                for (var index = 0; index < results.Length; index++)
                {
                    // photoSet.ImagesCount is read again on every pass, and index is the camera's
                    // position in the sorted order.
                    await _photoSetContentManagerService.ImportCameraImageSetAsync(results[index], photoSet, photoSet.ImagesCount, index, 0, -1, false, photoShootingSettings);
                }
                
                // Saving runs only after every import succeeded; any earlier exception skips it.
                await _projectsSavePointService.SaveAllProjects();

            }
            catch (ObjectDisposedException ex)
            {
                // A lost camera connection surfaces as ObjectDisposedException and gets a
                // localized connection message after cleanup.
                await cleanup(ex);
                await _messageService.ShowErrorAsync(_languageService.GetString("Camera connection lost."), _languageService.GetString("Camera connection error"));
            }
            catch (CameraCommandFailedException ex)
            {
                await cleanup(ex);
                // A failed camera command gets a localized message with an empty caption.
                await _messageService.ShowErrorAsync(_languageService.GetString("Camera operation failed."), string.Empty);
            }
            catch (Exception ex)
            {
                // Any other exception is shown with its own details after cleanup.
                await cleanup(ex);
                await _messageService.ShowErrorAsync(ex);
            }
        }
    }
}
