/*
 * Starts a background process that reshoots one frame of the active photo set. CanExecute enables
 * the command only when all of these hold: there is an active PhotoSet project, every camera can
 * enter the photo-shooting state, the turntable can too, the row count equals the camera count,
 * and the set has at least one image. ExecuteAsync takes the image from the parameter or from the
 * selection in the photo set's view model. It then starts the reshoot through the factory and
 * awaits its task. Any exception, including a missing image, is shown to the user as an error
 * instead of propagating.
 */
namespace Valmetra.Photo3DStudio.Core.Commands
{
    using System;
    using System.Linq;
    using System.Threading.Tasks;
    using CameraControl.Services.Interfaces;
    using Catel;
    using Catel.IoC;
    using Catel.MVVM;
    using Catel.Services;
    using Models;
    using Orc.ProjectManagement;
    using ProjectManagement.Models;
    using ProjectManagement.ViewModels;
    using Serilog;
    using Services.BackgroundProcesses;
    using Services.Interfaces;

    /// <summary>
    /// Handles ribbon 'reshoot frame' button clicked.
    /// </summary>
    internal class PhotoShootingReshootFrameCommandContainer : CommandContainerBase
    {
        #region Fields
        /// <summary>
        /// Creates one reshoot background process per call to StartNew, for the image it is given.
        /// </summary>
        private readonly ReshootFrameBackgroundProcess.Factory _factory;
        private readonly IMessageService _messageService;
        private readonly IProjectManager _projectManager;
        private readonly IViewModelManager _viewModelManager;
        private readonly ICameraManagerService _cameraManagerService;
        private readonly ITurntableControlStateManager _turntableControlStateManager;
        #endregion

        #region Constructors
        public PhotoShootingReshootFrameCommandContainer(ICommandManager commandManager, ReshootFrameBackgroundProcess.Factory factory, IMessageService messageService
            , IProjectManager projectManager, IViewModelManager viewModelManager
            , ICameraManagerService cameraManagerService, ITurntableControlStateManager turntableControlStateManager)
            : base(Commands.PhotoShooting.ReshootFrame, commandManager)
        {
            _factory = factory;
            _messageService = messageService;
            _projectManager = projectManager;
            _viewModelManager = viewModelManager;
            _cameraManagerService = cameraManagerService;
            _turntableControlStateManager = turntableControlStateManager;
        }
        #endregion

        #region Methods
        /// <inheritdoc />
        protected override bool CanExecute(object? parameter)
        {
            // A missing project manager, an active project of another type, or non-photo-set
            // content all end up as null here, which disables the command.
            var photoSet = (_projectManager?.ActiveProject as Project)?.ProjectContent as PhotoSet;
            // The cameras are copied into an array once, so the readiness check and the count
            // comparison see the same set of cameras.
            var cameras = _cameraManagerService?.Cameras.Items.ToArray();

            if (cameras is null || photoSet is null)
            {
                return false;
            }

            // Every camera has to be ready. A camera that cannot enter the shooting state disables
            // the command.
            bool canCamerasEnterPhotoShootingState = cameras.All(c => c.CanEnterPhotoShootingState());
            // If the turntable state manager is missing, the turntable counts as not ready.
            bool canTurntableEnterPhotoShootingState = _turntableControlStateManager?.CanEnterPhotoShootingState() ?? false;
            // One camera is needed per row. For example, 2 rows with 2 cameras passes, while 2
            // rows with 3 cameras disables the command.
            bool countOfRowsAndCamerasAreTheSame = photoSet.Rows.Count == cameras.Length;
            // There has to be at least one image, or there is no frame to reshoot.
            bool atLeastOneImageExistsInTheProject = photoSet.ImagesCount > 0;

            return canCamerasEnterPhotoShootingState && canTurntableEnterPhotoShootingState && countOfRowsAndCamerasAreTheSame && atLeastOneImageExistsInTheProject;
        }

        /// <inheritdoc />
        protected override async Task ExecuteAsync(object? parameter)
        {
            try
            {
                var image = (parameter as PhotoSetImage);

                if (image is null)
                {
                    // This hard cast throws if the active project is not a Project, and a null
                    // active project fails on the next line. The catch below reports both cases.
                    var project = (Project)_projectManager.ActiveProject;
                    var viewModels = _viewModelManager.GetViewModelsOfModel(project.ProjectContent).Cast<PhotoSetViewModel>();

                    // Single throws unless exactly one PhotoSetViewModel is registered for the
                    // content, and SelectedImage may still be null.
                    image = viewModels.Single().SelectedImage;
                }

                if (image is null)
                {
                    // Throwing here sends a missing selection into the catch, so the user sees an
                    // error dialog instead of nothing happening.
                    throw new ArgumentNullException();
                }

                // The whole background process is awaited, so the command keeps running until the
                // reshoot finishes or fails.
                await _factory.StartNew(image).Task.ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and not rethrown, so the command never fails toward
                // its caller.
                await _messageService.ShowErrorAsync(ex).ConfigureAwait(false);
            }
        }
        #endregion
    }
}
