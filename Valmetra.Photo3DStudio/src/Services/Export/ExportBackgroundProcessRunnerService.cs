/*
 * Runs an export from the user's request. It first saves all projects, then rejects an empty photo
 * set or a missing image name with a localized warning. Next it closes the backstage view and
 * starts the background process through the factory service, then awaits that process's task.
 * Start and finish are logged with the profile type name. Any failure is logged and shown to the
 * user instead of being passed to the caller.
 */
namespace Valmetra.Photo3DStudio.Services.Export
{
    using System.Threading.Tasks;
    using Catel.Services;
    using Interfaces;
    using Valmetra.Photo3DStudio.Core.Models;
    using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
    using Valmetra.Photo3DStudio.Services.Interfaces;
    using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;

    internal class ExportBackgroundProcessRunnerService : IExportBackgroundProcessRunnerService
    {
        private readonly IExportBackgroundProcessFactoryService _exportBackgroundProcessFactoryService;
        private readonly IRibbonBackstageControlService _ribbonBackstageControlService;
        private readonly IProjectsSavePointService _projectsSavePointService;
        private readonly ILanguageService _languageService;
        private readonly IMessageService _messageService;

        public ExportBackgroundProcessRunnerService(
            IExportBackgroundProcessFactoryService exportBackgroundProcessFactoryService, 
            IRibbonBackstageControlService ribbonBackstageControlService,
            IProjectsSavePointService projectsSavePointService, 
            ILanguageService languageService, 
            IMessageService messageService)
        {
            _exportBackgroundProcessFactoryService = exportBackgroundProcessFactoryService;
            _ribbonBackstageControlService = ribbonBackstageControlService;
            _projectsSavePointService = projectsSavePointService;
            _languageService = languageService;
            _messageService = messageService;
        }

        public async Task RunExport(Project project, Valmetra.Photo3DStudio.Export.Profiles.Models.ExportProfileBase exportProfile)
        {
            // Saving comes before validation, so projects are saved even when the export is then
            // rejected.
            await _projectsSavePointService.SaveAllProjects();

            // A null project, content that is not a photo set, and a photo set with zero images
            // all reduce to 0 and get the same warning.
            if (((project?.ProjectContent as PhotoSet)?.ImagesCount ?? 0) == 0)
            {
                await _messageService.ShowWarningAsync(_languageService.GetString("Nothing to export, please open 3D photo for export."), "");
                return;
            }

            // Since && binds tighter than ||, the template is checked when templating is on and
            // the plain name otherwise; a whitespace-only value counts as empty.
            if (exportProfile.IsUsingImageNameTemplate && string.IsNullOrWhiteSpace(exportProfile.ImageNameTemplate) ||
                !exportProfile.IsUsingImageNameTemplate && string.IsNullOrWhiteSpace(exportProfile.ImageName))
            {
                await _messageService.ShowWarningAsync(_languageService.GetString("Please specify non-empty image name."), "");
                return;
            }

            try
            {
                // The backstage is closed before the process starts and is not reopened if the
                // export fails.
                _ribbonBackstageControlService.IsBackstageOpen = false;

                Serilog.Log.Information("Export process for {Profile} started", exportProfile.GetType().Name);
                // Awaiting the task makes RunExport finish only when the export itself ends, and
                // errors from StartNew and from the task both reach the catch below.
                await _exportBackgroundProcessFactoryService.StartNew(project, exportProfile).Task;
                Serilog.Log.Information("Export process for {Profile} finished", exportProfile.GetType().Name);
            }
            catch (System.Exception ex)
            {
                // The exception is not rethrown, so callers always see a completed task.
                Serilog.Log.Error(ex, "Error occured during export process");
                await _messageService.ShowErrorAsync(ex);
            }
        }
    }
}
