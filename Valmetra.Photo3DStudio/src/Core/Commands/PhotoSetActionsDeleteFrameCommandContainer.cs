/*
 * Deletes one frame from the active photo-set project after a series of guards and a user
 * confirmation. ExecuteAsync returns silently if there is no active Project or its content is not
 * a PhotoSet. It shows an information message and stops if the set has more than one row or any
 * image filter affects ordering. Once the user confirms, the image comes from the parameter or
 * from the photo-set view model's selection. The image is removed with normalize set to true, and
 * then all projects are saved through the save-point service.
 */
namespace Valmetra.Photo3DStudio.Core.Commands
{
    using System.Linq;
    using System.Threading.Tasks;
    using Catel.MVVM;
    using Catel.Services;
    using ProjectManagement.Models;
    using ProjectManagement.ViewModels;
    using Orc.ProjectManagement;
    using Services.Interfaces;
    using Services.ProjectManagement.Interfaces;

    /// <summary>
    /// Deletes frame.
    /// </summary>
    internal class PhotoSetActionsDeleteFrameCommandContainer : CommandContainerBase
    {
        #region Fields

        /// <summary>
        /// Instance of <see cref="IProjectManager"/>.
        /// </summary>
        private readonly IProjectManager _projectManager;

        /// <summary>
        /// Instance of <see cref="IPhotoSetContentManagerService"/>.
        /// </summary>
        private readonly IPhotoSetContentManagerService _photoSetContentManager;

        /// <summary>
        /// Instance of <see cref="ILanguageService"/>.
        /// </summary>
        private readonly ILanguageService _languageService;

        /// <summary>
        /// Instance of <see cref="IMessageService"/>.
        /// </summary>
        private readonly IMessageService _messageService;

        /// <summary>
        /// Instance of <see cref="IProjectsSavePointService"/>.
        /// </summary>
        private readonly IProjectsSavePointService _projectsSavePointService;

        /// <summary>
        /// Used only to find the PhotoSetViewModel bound to the photo set, so the selected image
        /// can be read when no parameter is given.
        /// </summary>
        private readonly IViewModelManager _viewModelManager;
        #endregion

        #region Constructors
        public PhotoSetActionsDeleteFrameCommandContainer(ICommandManager commandManager, IProjectManager projectManager
            , IPhotoSetContentManagerService photoSetContentManager
            , IMessageService messageService
            , ILanguageService languageService
            , IProjectsSavePointService projectsSavePointService
            , IViewModelManager viewModelManager)
            : base(Commands.PhotoSetActions.DeleteFrame, commandManager)
        {
            _projectManager = projectManager;
            _photoSetContentManager = photoSetContentManager;
            _messageService = messageService;
            _languageService = languageService;
            _projectsSavePointService = projectsSavePointService;
            _viewModelManager = viewModelManager;
        }
        #endregion

        #region Methods
        /// <inheritdoc />
        protected override async Task ExecuteAsync(object? parameter)
        {
            if (_projectManager.ActiveProject is not Project project)
            {
                return;
            }

            if (project.ProjectContent is not PhotoSet photoSet)
            {
                return;
            }

            // For example, a set with two rows gets the message and is left unchanged, while a
            // single-row set goes on to the next check.
            if (photoSet.Rows.Count > 1)
            {
                await _messageService.ShowInformationAsync(_languageService.GetString("Unable to delete photo: not supported for multi row photo sets."), string.Empty);
                return;
            }

            // Deletion is refused while any filter that affects order is applied. The user has to
            // revert such filters before a frame can be removed.
            if (project.ImageFilters.Any(filter => filter.AffectsOrder))
            {
                await _messageService.ShowInformationAsync(_languageService.GetString("Unable to delete photo: please revert all filters that affect images order."), string.Empty);
                return;
            }

            // All guards run before the dialog, so the user is asked only when the deletion could
            // actually proceed.
            if (await GetConfirmation())
            {
                // From the ribbon there is no parameter: the selected image is deleted, as ReshootFrame does.
                var image = parameter as PhotoSetImage ?? GetSelectedImage(photoSet);
                // Removal is awaited before saving, so the saved state already includes the
                // deletion.
                await _photoSetContentManager.RemoveSingleImageAsync(image, normalize: true);
                // Saving happens only on the confirmed path. If the user declines, both the
                // project and the saved state stay as they were.
                await _projectsSavePointService.SaveAllProjects();
            }
        }

        private PhotoSetImage GetSelectedImage(PhotoSet photoSet)
        {
            // Cast throws if any view model of the photo set is not a PhotoSetViewModel. Single
            // throws unless exactly one view model is registered for the model.
            return _viewModelManager.GetViewModelsOfModel(photoSet).Cast<PhotoSetViewModel>().Single().SelectedImage;
        }

        private async Task<bool> GetConfirmation()
        {
            MessageResult result = await _messageService.ShowAsync(_languageService.GetString("Are you sure you want to delete frame?"), _languageService.GetString("Confirmation"), MessageButton.YesNo, MessageImage.Question);

            // Both Yes and OK count as confirmation, and any other answer cancels the deletion.
            return result == MessageResult.Yes || result == MessageResult.OK;
        }
        #endregion
    }
}
