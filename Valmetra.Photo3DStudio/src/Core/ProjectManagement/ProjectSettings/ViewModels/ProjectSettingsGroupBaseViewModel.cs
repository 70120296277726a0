/*
 * Abstract base for settings-group view models that only forwards the language service to
 * LocalizedViewModelBase, which subclasses use to localize their titles.
 */
using Catel.MVVM;
using Catel.Services;
using Valmetra.Photo3DStudio.Localization.ViewModels;

namespace Valmetra.Photo3DStudio.Core.ProjectManagement.ProjectSettings.ViewModels
{
    public abstract class ProjectSettingsGroupBaseViewModel : LocalizedViewModelBase
    {
        protected ProjectSettingsGroupBaseViewModel(ILanguageService languageService) : base(languageService)
        {
        }
    }
}
