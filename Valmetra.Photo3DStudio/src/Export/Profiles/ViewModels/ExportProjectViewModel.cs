/*
 * Exposes the export profile of each supported type for whichever project is active.
 * InitializeAsync takes SelectedProject from the project manager and subscribes to activation, and
 * CloseAsync unsubscribes. Every change of SelectedProject re-raises all six profile properties,
 * whose getters go through GetExportProfile. A read either returns the existing profile of that
 * type from the project settings or, when the project content accepts that type, creates one and
 * adds it to the settings, so reading a property can modify the project.
 */
using Catel;
using Catel.Data;
using Catel.MVVM;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Services.Export.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using System.Linq;
using System.Threading.Tasks;

namespace Valmetra.Photo3DStudio.Export.Profiles.ViewModels
{
    public class ExportProjectViewModel : ViewModelBase
    {
        private readonly IProjectManager _projectManager;
        private readonly IExportProfileFactoryService _exportProfileFactory;

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        public Project SelectedProject
        {
            get { return GetValue<Project>(SelectedProjectProperty); }
            set { SetValue(SelectedProjectProperty, value); }
        }

        /// <summary>
        /// Register the SelectedProject property so it is known in the class.
        /// </summary>
        public static readonly PropertyData SelectedProjectProperty = RegisterProperty(nameof(SelectedProject), typeof(Project), default(Project), (sender, e) => ((ExportProjectViewModel)sender).OnSelectedProjectChanged());
        
        /// <summary>
        /// Each getter searches the project again on every read; nothing is cached in this view
        /// model.
        /// </summary>
        public OriginalImagesExportProfile OriginalImagesExportProfile => GetExportProfile<OriginalImagesExportProfile>();

        public ProcessedImagesExportProfile ProcessedImagesExportProfile => GetExportProfile<ProcessedImagesExportProfile>();

        public HtmlPlayerExportProfile HtmlPlayerExportProfile => GetExportProfile<HtmlPlayerExportProfile>();

        public PhotoSetToVideoExportProfile PhotoSetToVideoExportProfile => GetExportProfile<PhotoSetToVideoExportProfile>();

        public ImageAtlasExportProfile ImageAtlasExportProfile => GetExportProfile<ImageAtlasExportProfile>();

        public PhotoSetToCloudExportProfile PhotoSetToCloudExportProfile => GetExportProfile<PhotoSetToCloudExportProfile>();

        public ExportProjectViewModel(IProjectManager projectManager, IExportProfileFactoryService exportProfileFactory, ISoftwareActivationService softwareActivationService)
        {
            _projectManager = projectManager;
            _exportProfileFactory = exportProfileFactory;
        }

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync();

            // Seeds the selection before subscribing, so a project that is already active is shown
            // right away.
            SelectedProject = (Project)_projectManager.ActiveProject;

            _projectManager.ProjectActivatedAsync += ProjectManagerOnProjectActivatedAsync;
        }

        protected override async Task CloseAsync()
        {
            // Removes the handler so the project manager no longer keeps this closed view model
            // alive or updates it.
            _projectManager.ProjectActivatedAsync -= ProjectManagerOnProjectActivatedAsync;

            await base.CloseAsync();
        }

        /// <summary>
        /// The profile properties are computed from SelectedProject, so bindings must be told to
        /// read them again.
        /// </summary>
        private void OnSelectedProjectChanged()
        {
            RaisePropertyChanged(nameof(OriginalImagesExportProfile));
            RaisePropertyChanged(nameof(ProcessedImagesExportProfile));
            RaisePropertyChanged(nameof(HtmlPlayerExportProfile));
            RaisePropertyChanged(nameof(PhotoSetToVideoExportProfile));
            RaisePropertyChanged(nameof(ImageAtlasExportProfile));
            RaisePropertyChanged(nameof(PhotoSetToCloudExportProfile));
        }

        private Task ProjectManagerOnProjectActivatedAsync(object sender, ProjectUpdatedEventArgs e)
        {
            // The handler completes synchronously; it only switches the selection.
            SelectedProject = (Project)e.NewProject;

            return Task.CompletedTask;
        }

        private TExportProfile GetExportProfile<TExportProfile>() where TExportProfile : ExportProfileBase, new()
        {
            // With no project, or a project without settings or a profile list, every profile
            // property returns null.
            var exportProfiles = SelectedProject?.Settings?.ExportProfiles;

            if (exportProfiles is null)
            {
                return default;
            }

            // SingleOrDefault throws if the list holds two profiles of the same type.
            var exportProfile = exportProfiles.OfType<TExportProfile>().SingleOrDefault();

            if (exportProfile is not null)
            {
                return exportProfile;
            }

            // Types the project content does not accept yield null rather than a new profile.
            if (!SelectedProject.ProjectContent.AcceptableExportProfileTypes.Contains(typeof(TExportProfile)))
            {
                return default;
            }

            // On the first read of an accepted but missing type, the new profile is stored in the
            // settings, so later reads find it at the lookup above.
            exportProfile = _exportProfileFactory.CreateExportProfile<TExportProfile>();

            exportProfiles.Add(exportProfile);

            return exportProfile;
        }
    }
}
