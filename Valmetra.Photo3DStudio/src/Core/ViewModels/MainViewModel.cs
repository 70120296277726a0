/*
 * Drives the main window's docking layout. It mirrors the application model's opened projects into
 * a collection of project document view models, and keeps a set of side panels that starts with a
 * toolbar and gains one panel per camera. It also keeps the selected project, the active docked
 * content and the project manager's active project in step. InitializeAsync builds both
 * collections, hooks the collection, activation and camera events, then replays the current active
 * project so the selection starts out right. CloseAsync unhooks activation and saves all projects
 * before the base close.
 */
namespace Valmetra.Photo3DStudio.Core.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using Catel;
    using Catel.Data;
    using Catel.IoC;
    using Catel.MVVM;
    using Catel.Services;
    using DynamicData;
    using DynamicData.Binding;
    using Orc.ProjectManagement;
    using Valmetra.Photo3DStudio.CameraControl.Models;
    using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
    using Valmetra.Photo3DStudio.Common.Interfaces;
    using Valmetra.Photo3DStudio.Core.Models;
    using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
    using Valmetra.Photo3DStudio.Core.ProjectManagement.ViewModels;
    using Valmetra.Photo3DStudio.ImageProcessing.ViewModels;
    using Valmetra.Photo3DStudio.Services.Interfaces;
    using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;

    internal class MainViewModel : ViewModelBase
    {
        private readonly IProjectManager _projectManager;
        private readonly IProjectsSavePointService _projectsSavePointService;
        private readonly ICameraManagerService _cameraManagerService;
        private readonly IDispatcherService _dispatcherService;
        private readonly ITypeFactory _typeFactory;

        public MainViewModel(
            IProjectManager projectManager,
            ICameraManagerService cameraManagerService,
            IDispatcherService dispatcherService,
            ITypeFactory typeFactory,
            IProjectsSavePointService projectsSavePointService)
        {
            _projectManager = projectManager;
            _cameraManagerService = cameraManagerService;
            _dispatcherService = dispatcherService;
            _typeFactory = typeFactory;
            _projectsSavePointService = projectsSavePointService;

            // Created in the constructor rather than in InitializeAsync, because InitializeAsync
            // reads AppModel.OpenedProjects and so needs it already present.
            AppModel = this.GetTypeFactory().CreateInstanceWithParametersAndAutoCompletion<ApplicationModel>();
        }

        /// <summary>
        /// Registers AppModel as a Catel model. With SupportIEditableObject off, Catel does not run
        /// BeginEdit/CancelEdit on it.
        /// </summary>
        [Model(SupportIEditableObject = false)]
        public ApplicationModel AppModel { get; }

        /// <summary>
        /// Stays null until InitializeAsync assigns it, so the two visibility properties below,
        /// which read its Count, need initialization to have run first.
        /// </summary>
        public ObservableCollection<ProjectDockableDocumentViewModel> DocumentsSource
        {
            get => GetValue<ObservableCollection<ProjectDockableDocumentViewModel>>(DocumentsSourceProperty);
            set => SetValue(DocumentsSourceProperty, value);
        }

        public static readonly PropertyData DocumentsSourceProperty = RegisterProperty(nameof(DocumentsSource), typeof(ObservableCollection<ProjectDockableDocumentViewModel>), null);

        public ObservableCollection<IViewModel> AnchorablesSource
        {
            get => GetValue<ObservableCollection<IViewModel>>(AnchorablesSourceProperty);
            set => SetValue(AnchorablesSourceProperty, value);
        }

        public static readonly PropertyData AnchorablesSourceProperty = RegisterProperty(nameof(AnchorablesSource), typeof(ObservableCollection<IViewModel>), null);

        public Project SelectedProject
        {
            get => GetValue<Project>(SelectedProjectProperty);
            set => SetValue(SelectedProjectProperty, value);
        }

        /// <summary>
        /// This change callback and the one on ActiveContent set each other. Selecting project P
        /// makes ActiveContent P's document, whose callback sets SelectedProject to P again, an
        /// equal value, so the round trip ends there.
        /// </summary>
        public static readonly PropertyData SelectedProjectProperty = RegisterProperty(nameof(SelectedProject), typeof(Project), null,
            (sender, e) => ((MainViewModel)sender).OnSelectedProjectChanged());

        public IViewModel ActiveContent
        {
            get => GetValue<IViewModel>(ActiveContentProperty);
            set => SetValue(ActiveContentProperty, value);
        }

        public static readonly PropertyData ActiveContentProperty = RegisterProperty(nameof(ActiveContent), typeof(IViewModel), null,
            (sender, e) => ((MainViewModel)sender).OnActiveContentChanged());

        /// <summary>
        /// Always the opposite of IsWelcomeScreenVisible: one or more documents show the docking
        /// manager, zero shows the welcome screen.
        /// </summary>
        public bool IsDockingManagerVisible => DocumentsSource.Count > 0;

        public bool IsWelcomeScreenVisible => DocumentsSource.Count == 0;

        protected override async Task InitializeAsync()
        {
            await base.InitializeAsync().ConfigureAwait(false);

            // Takes a snapshot of the projects already open, then subscribes, so later additions
            // and removals arrive through OpenedProjectsOnCollectionChanged.
            DocumentsSource = new ObservableCollection<ProjectDockableDocumentViewModel>(
                AppModel.OpenedProjects.Select(project => _typeFactory.CreateInstanceWithParametersAndAutoCompletion<ProjectDockableDocumentViewModel>(project)));
            AppModel.OpenedProjects.CollectionChanged += OpenedProjectsOnCollectionChanged;
            // Item adds and removes re-raise the visibility properties; replacing the whole
            // collection is covered in OnPropertyChanged instead.
            DocumentsSource.CollectionChanged += DocumentsSourceOnCollectionChanged;

            // The toolbar panel is the first anchorable and receives this view model as its
            // construction parameter.
            AnchorablesSource = new ObservableCollection<IViewModel>
            {
                _typeFactory.CreateInstanceWithParametersAndAutoCompletion<ToolbarDockableDocumentViewModel>(this)
            };

            _projectManager.ProjectActivatedAsync += ProjectManagerOnProjectActivatedAsync;

            // DynamicData's Connect emits the cameras already in the cache as additions too, so
            // OnCameraAdded runs for existing cameras as well as new ones.
            _cameraManagerService.Cameras
                .Connect()
                .OnItemAdded(OnCameraAdded)
                .Subscribe();

            // Replays an activation with no old project and the current active project, so a
            // project activated before this subscription still becomes SelectedProject.
            await ProjectManagerOnProjectActivatedAsync(_projectManager, new ProjectUpdatedEventArgs(null, _projectManager.ActiveProject)).ConfigureAwait(false);
        }

        protected override async Task CloseAsync()
        {
            // Unhooked first so activations raised while projects are saving no longer touch this
            // view model.
            _projectManager.ProjectActivatedAsync -= ProjectManagerOnProjectActivatedAsync;

            // The base close waits until every project has been saved.
            await _projectsSavePointService.SaveAllProjects().ConfigureAwait(false);

            await base.CloseAsync().ConfigureAwait(false);
        }

        private void DocumentsSourceOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsDockingManagerVisible));
            RaisePropertyChanged(nameof(IsWelcomeScreenVisible));
        }

        private void OpenedProjectsOnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A Replace change carries both NewItems and OldItems, so both branches can run for
            // one event.
            if (e.NewItems != null)
            {
                foreach (var newItem in e.NewItems)
                {
                    DocumentsSource.Add(_typeFactory.CreateInstanceWithParametersAndAutoCompletion<ProjectDockableDocumentViewModel>(newItem));
                }
            }

            if (e.OldItems != null)
            {
                foreach (var oldItem in e.OldItems)
                {
                    // oldItem is typed object, so == compares references. First throws if no
                    // document holds that exact project, which relies on each opened project
                    // getting one document, created either in InitializeAsync or in the add branch
                    // above.
                    DocumentsSource.Remove(DocumentsSource.First(ds => ds.Project == oldItem));
                }
            }
        }

        private void OnCameraAdded(CameraController controller)
        {
            // Runs through the dispatcher service so the bound AnchorablesSource is changed on the
            // UI thread.
            _dispatcherService.Invoke(() =>
            {
                var anchorable = _typeFactory.CreateInstanceWithParametersAndAutoCompletion<CameraControlDockableDocumentViewModel>(controller);
                AnchorablesSource.Add(anchorable);

                // The captured anchorable identifies which panel to drop when this controller is
                // disposed; the removal goes through the dispatcher as well.
                controller.Disposed += sender => _dispatcherService.Invoke(() => { AnchorablesSource.Remove(anchorable); });
            });
        }

        private void OnSelectedProjectChanged()
        {
            // Activation is started without awaiting it, and ActiveContent is updated at once.
            _projectManager.SetActiveProjectAsync(SelectedProject);
            // Matches by Project reference. It yields null when no document matches, for example
            // when SelectedProject is null.
            ActiveContent = DocumentsSource.FirstOrDefault(s => s.Project == SelectedProject);
        }

        private void OnActiveContentChanged()
        {
            // Only project documents change the selection; activating the toolbar or a camera
            // panel leaves SelectedProject as it is.
            if (ActiveContent is ProjectDockableDocumentViewModel projectDockableDocumentViewModel)
            {
                SelectedProject = projectDockableDocumentViewModel.Project;
            }
        }

        private Task ProjectManagerOnProjectActivatedAsync(object sender, ProjectUpdatedEventArgs e)
        {
            // A null NewProject passes through the cast and clears the selection.
            SelectedProject = (Project)e.NewProject;

            return Task.CompletedTask;
        }

        protected override void OnPropertyChanged(AdvancedPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Raised when the whole collection is replaced, including its first assignment in
            // InitializeAsync; item-level changes are handled in
            // DocumentsSourceOnCollectionChanged.
            if (e.PropertyName.Equals(nameof(DocumentsSource)))
            {
                RaisePropertyChanged(nameof(IsDockingManagerVisible));
            }

            if (e.PropertyName.Equals(nameof(DocumentsSource)))
            {
                RaisePropertyChanged(nameof(IsWelcomeScreenVisible));
            }
        }
    }
}
