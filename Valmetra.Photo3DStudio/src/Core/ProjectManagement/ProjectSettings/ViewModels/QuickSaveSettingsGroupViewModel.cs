/*
 * View model for the quick-save settings page that adds an export-all command to the shared
 * quick-export view model base. The command runs the background export service once for each
 * profile in ExportProfiles, in list order. It awaits each export before starting the next and
 * passes the project manager's active project to every run. The page title is looked up through
 * the language service.
 */
using System.Threading.Tasks;
using Catel.MVVM;
using Catel.Services;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Services.Export.Interfaces;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;
using Project = Valmetra.Photo3DStudio.Core.ProjectManagement.Models.Project;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.ViewModels
{
    public class QuickSaveSettingsGroupViewModel : QuickExportSettingsGroupViewModelBase
    {
        private readonly IProjectManager _projectManager;
        private readonly IExportBackgroundProcessRunnerService _exportBackgroundProcessRunnerService;

        public QuickSaveSettingsGroupViewModel(
            QuickExportSettingsGroupBase settingsGroup,
            IViewModelFactory viewModelFactory,
            IUIVisualizerService uiVisualizerService,
            IMessageService messageService,
            ILanguageServiceExtended languageService,
            IProjectManager projectManager,
            IExportBackgroundProcessRunnerService exportBackgroundProcessRunnerService,
            IExportProfileFactoryService exportProfileFactoryService) 
            : base(settingsGroup, viewModelFactory, uiVisualizerService, messageService, languageService, exportProfileFactoryService)
        {
            _projectManager = projectManager;
            _exportBackgroundProcessRunnerService = exportBackgroundProcessRunnerService;

            ExportAll = new TaskCommand(ExecuteExportAll);
        }

        public override string Title => LanguageService.GetString("Quicksave");

        public TaskCommand ExportAll { get; }

        private async Task ExecuteExportAll()
        {
            // An empty profile list makes the command finish without exporting anything.
            foreach (var exportProfile in ExportProfiles)
            {
                // The active project is read again on every pass, so a project switch during the
                // loop affects the exports that follow. If the active project is not a Project,
                // the cast gives null.
                var activeProject = _projectManager.ActiveProject as Project;
                // ConfigureAwait(false) lets the rest of the loop continue without returning to
                // the calling context, such as the UI thread.
                await _exportBackgroundProcessRunnerService.RunExport(activeProject, exportProfile).ConfigureAwait(false);
            }
        }
    }
}
