/*
 * View model of the auto-save panel that adds only a title to the quick export settings base.
 */
using Catel.MVVM;
using Catel.Services;
using Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.Models;
using Valmetra.Photo3DStudio.Services.Export.Interfaces;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.ViewModels
{
    /// <summary>
    /// Auto-save panel: the profiles that photo shooting exports with once it finishes.
    /// </summary>
    public class AutoSaveSettingsGroupViewModel : QuickExportSettingsGroupViewModelBase
    {
        /// <summary>
        /// Passes every dependency to the base unchanged.
        /// </summary>
        public AutoSaveSettingsGroupViewModel(
            QuickExportSettingsGroupBase settingsGroup,
            IViewModelFactory viewModelFactory,
            IUIVisualizerService uiVisualizerService,
            IMessageService messageService,
            ILanguageServiceExtended languageService,
            IExportProfileFactoryService exportProfileFactoryService)
            : base(settingsGroup, viewModelFactory, uiVisualizerService, messageService, languageService, exportProfileFactoryService)
        {
        }

        /// <summary>
        /// Looked up through the language service on each read, so the title follows a change of
        /// language.
        /// </summary>
        public override string Title => LanguageService.GetString("Autosave");
    }
}
