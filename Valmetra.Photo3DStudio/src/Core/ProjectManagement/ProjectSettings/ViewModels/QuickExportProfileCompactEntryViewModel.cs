/*
 * Compact list entry for one quick export profile: its title is the profile's localized name, and
 * its Export command starts a background export of the currently active project with that profile.
 */
using Catel.MVVM;
using Orc.ProjectManagement;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Localization.ViewModels;
using Valmetra.Photo3DStudio.Services.Export.Interfaces;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.ViewModels
{
    public class QuickExportProfileCompactEntryViewModel : LocalizedViewModelBase
    {
        private readonly IExportProfileLocalizedNameProvider _exportProfileLocalizedNameProvider;

        public QuickExportProfileCompactEntryViewModel(ExportProfileBase exportProfile, Catel.Services.ILanguageService languageService, IExportProfileLocalizedNameProvider exportProfileLocalizedNameProvider, IExportBackgroundProcessRunnerService exportBackgroundProcessRunnerService, IProjectManager projectManager) : base(languageService)
        {
            ExportProfile = exportProfile;
            _exportProfileLocalizedNameProvider = exportProfileLocalizedNameProvider;

            // ActiveProject and ExportProfile are read each time the command runs, not when it is
            // created; the active project must be a Project, or the cast throws.
            Export = new TaskCommand(() => exportBackgroundProcessRunnerService.RunExport((Project)projectManager.ActiveProject, ExportProfile));
        }

        /// <summary>
        /// Looks the name up by the profile's runtime type, and returns an empty title when the
        /// provider or its result is null.
        /// </summary>
        public override string Title => _exportProfileLocalizedNameProvider?.GetExportProfileName(ExportProfile?.GetType()) ?? string.Empty;

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [Model(SupportIEditableObject = true)]
        public ExportProfileBase ExportProfile { get; set; }

        public TaskCommand Export { get; set; }
    }
}
