/*
 * Dialog view model for editing one export profile; with IEditableObject support turned on, Catel
 * can begin, commit or cancel edits on the profile itself, and the title shows the profile's
 * localized name.
 */
using Catel.MVVM;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Localization.ViewModels;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.ViewModels
{
    public class QuickExportProfileEditorViewModel : LocalizedViewModelBase
    {
        private readonly IExportProfileLocalizedNameProvider _exportProfileLocalizedNameProvider;

        public QuickExportProfileEditorViewModel(ExportProfileBase exportProfile, Catel.Services.ILanguageService languageService, IExportProfileLocalizedNameProvider exportProfileLocalizedNameProvider) : base(languageService)
        {
            ExportProfile = exportProfile;
            _exportProfileLocalizedNameProvider = exportProfileLocalizedNameProvider;
        }

        /// <summary>
        /// Uses the profile's runtime type, so each profile subclass gets its own localized name,
        /// and falls back to an empty string when none is found.
        /// </summary>
        public override string Title { get { return _exportProfileLocalizedNameProvider?.GetExportProfileName(ExportProfile?.GetType()) ?? string.Empty; } }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        [Model(SupportIEditableObject = true)]
        public ExportProfileBase ExportProfile { get; set; }
    }
}
