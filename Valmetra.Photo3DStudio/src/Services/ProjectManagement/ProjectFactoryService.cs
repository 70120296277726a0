/*
 * Builds new photo-set and video projects and registers them with the project manager. Each
 * project gets a fresh GUID string as its location, a unique id, the current local time, settings
 * and a title, the title coming from the generator when none is given. RegisterProject saves the
 * project and then loads it by location, and returns the manager's active project. The import
 * methods create one empty photo-set project per input and pass it, together with a matrix of
 * files, to a background import process. CreateDefaultProjectSettingsProfile decides which
 * settings groups each content type starts with.
 */
namespace Valmetra.Photo3DStudio.Services.ProjectManagement
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO.Abstractions;
    using System.Linq;
    using System.Threading.Tasks;
    using Catel;
    using Catel.Collections;
    using Orc.ProjectManagement;
    using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
    using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
    using Valmetra.Photo3DStudio.Export.Profiles.Models;
    using Valmetra.Photo3DStudio.Import.Models;
    using Valmetra.Photo3DStudio.Services.Interfaces;
    using Valmetra.Photo3DStudio.Services.ProjectManagement.Extensions;
    using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
    using Valmetra.Photo3DStudio.Utility.Extensions;

    internal class ProjectFactoryService : IProjectFactoryService
    {
        private readonly IProjectManager _projectManager;
        private readonly IProjectTitleGeneratorService _projectTitleGeneratorService;
        private readonly IProjectSettingsSynchronizerService _projectSettingsSynchronizerService;
        private readonly ImportProjectBackgroundProcess.Factory _importProjectBackgroundProcessFactory;
        private readonly IFileSystem _fileSystem;

        public ProjectFactoryService(IProjectManager projectManager, IProjectTitleGeneratorService projectTitleGeneratorService, IProjectSettingsSynchronizerService projectSettingsSynchronizerService
            , ImportProjectBackgroundProcess.Factory importProjectBackgroundProcessFactory, IFileSystem fileSystem)
        {
            _projectManager = projectManager;
            _projectTitleGeneratorService = projectTitleGeneratorService;
            _projectSettingsSynchronizerService = projectSettingsSynchronizerService;
            _importProjectBackgroundProcessFactory = importProjectBackgroundProcessFactory;
            _fileSystem = fileSystem;
        }

        /// <summary>
        /// Each file gets its own photo-set project, which the import fills with the video's frames.
        /// </summary>
        public async Task InitializeExistingVideoFilesProjectAsync(string[] files)
        {
            // Projects are created one at a time, each saved and loaded before the next begins.
            // Their imports are started but not awaited. An empty array creates nothing.
            foreach (var file in files)
            {
                var project = await InitializeNewEmptyPhotoSetProjectAsync();
                // The import receives a one-by-one two-dimensional array that holds only this
                // file.
                _importProjectBackgroundProcessFactory.StartNew(new[,] { { _fileSystem.FileInfo.FromFileName(file) } }, project);
            }
        }

        /// <summary>
        /// The picked series becomes one photo-set project, and each folder of other files one more.
        /// </summary>
        public async Task InitializeExistingPhotoSetFilesProjectFromStructureAsync(ProjectInfo projectInfo)
        {
            // The main matrix comes first, followed by one matrix built for each multi-row photo
            // set. For example, two extra sets give three matrices and so three projects.
            var matrices = new[] { projectInfo.Matrix }
                .Concat(projectInfo.MultiRowPhotoSets.Select(ImportProjectHelper.BuildMatrix))
                .ToArray();
            foreach (var matrix in matrices)
            {
                var project = await InitializeNewEmptyPhotoSetProjectAsync();
                _importProjectBackgroundProcessFactory.StartNew(matrix, project);
            }
        }

        public async Task<Project> InitializeNewEmptyPhotoSetProjectAsync(string? title = null)
        {
            // The location is a bare GUID string, not a full path.
            var location = GenerateNewProjectLocation();

            // Rows starts as an empty collection, ready to be filled.
            var projectContent = new PhotoSet
            {
                Rows = new FastObservableCollection<PhotoSetRow>()
            };

            var project = new Project
            {
                Id = UniqueIdentifierHelper.GetUniqueIdentifier<IProject>(),
                Location = location,
                CreatedOn = DateTime.Now,
                ProjectContent = projectContent,
                Settings = this.CreateDefaultSettings<PhotoSet>()
            };

            // Links the content back to the project that owns it.
            project.ProjectContent.Project = project;

            // The title is assigned last because the generator receives the finished project, with
            // its location, content and settings already set. It is used only when the given title
            // comes back null from NullOrWhitespaceAsNull.
            project.Title = title.NullOrWhitespaceAsNull() ?? _projectTitleGeneratorService.GetGeneratedProjectTitle(project);

            return await RegisterProject(project);
        }

        public async Task<Project> InitializeNewEmptyVideoProjectAsync(string? title = null)
        {
            var location = GenerateNewProjectLocation();

            var projectContent = new Video();

            var project = new Project
            {
                Id = UniqueIdentifierHelper.GetUniqueIdentifier<IProject>(),
                Location = location,
                CreatedOn = DateTime.Now,
                ProjectContent = projectContent,
                Settings = this.CreateDefaultSettings<Video>()
            };

            project.Title = title.NullOrWhitespaceAsNull() ?? _projectTitleGeneratorService.GetGeneratedProjectTitle(project);

            return await RegisterProject(project);
        }

        public async Task<Project> InitializeNewEmptyPhotoSetProjectWithSettingsAsync(ProjectSettingsProfile settings, string? title = null)
        {
            var location = GenerateNewProjectLocation();

            var projectContent = new PhotoSet();
            // The profile is deep-copied through serialization, so editing the new project's
            // settings leaves the caller's profile unchanged.
            var profile = _projectSettingsSynchronizerService.CloneSettingsProfile(settings);

            var project = new Project
            {
                Id = UniqueIdentifierHelper.GetUniqueIdentifier<IProject>(),
                Location = location,
                CreatedOn = DateTime.Now,
                ProjectContent = projectContent,
                Settings = profile
            };

            project.ProjectContent.Project = project;

            project.Title = title.NullOrWhitespaceAsNull() ?? _projectTitleGeneratorService.GetGeneratedProjectTitle(project);

            return await RegisterProject(project);
        }

        /// <summary>
        /// Only PhotoSet and Video are accepted. A photo set gets five settings groups: turntable,
        /// photo shooting, light control, quick save and auto save. A video gets only the turntable
        /// group. Both start with an empty list of export profiles.
        /// </summary>
        public ProjectSettingsProfile CreateDefaultProjectSettingsProfile(Type projectContentType)
        {
            if (projectContentType == typeof(PhotoSet))
            {
                return new ProjectSettingsProfile
                {
                    ProjectContentType = typeof(PhotoSet),
                    SettingsGroups = new ObservableCollection<ProjectSettingsGroupBase>
                    {
                        new TurntableSettingsGroup(),
                        new PhotoShootingSettingsGroup(),
                        new LightControlSettingsGroup(),
                        new QuickSaveSettingsGroup(),
                        new AutoSaveSettingsGroup(),
                    },
                    ExportProfiles = new ObservableCollection<ExportProfileBase>()
                };
            }
            else if (projectContentType == typeof(Video))
            {
                return new ProjectSettingsProfile
                {
                    ProjectContentType = typeof(Video),
                    SettingsGroups = new ObservableCollection<ProjectSettingsGroupBase>
                    {
                        new TurntableSettingsGroup(),
                    },
                    ExportProfiles = new ObservableCollection<ExportProfileBase>()
                };
            }

            // Any other type, including null, ends here, because neither typeof comparison
            // matches.
            throw new ArgumentException("projectContentType");
        }

        private async Task<Project> RegisterProject(Project uninitializedProject)
        {
            Argument.IsNotNull(() => uninitializedProject);

            // A project the manager already holds is returned as it is, without being saved or
            // loaded again.
            if (_projectManager.Projects.Contains(uninitializedProject))
            {
                return uninitializedProject;
            }

            // First, save the project
            if (!await _projectManager.SaveAsync(uninitializedProject))
            {
                // A failed save throws, so the project is never loaded.
                throw new InvalidOperationException("Cannot initialize new empty project (failed to save).");
            }

            // Loading by the location that was just saved makes the project the manager's active
            // project.
            if (!await _projectManager.LoadAsync(uninitializedProject.Location))
            {
                throw new InvalidOperationException("Cannot initialize new empty project (failed to load).");
            }

            // The caller receives the manager's active project after the load, not the argument it
            // passed in.
            return (Project) _projectManager.ActiveProject;
        }

        private static string GenerateNewProjectLocation()
        {
            // Guid.ToString gives the 36-character form with hyphens, so every new project gets
            // its own location name.
            return Guid.NewGuid().ToString();
        }
    }
}
