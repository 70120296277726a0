/*
 * Backs the confirmation dialog that StatusBarViewModel opens before a user-started update. It
 * carries the release notes supplied at creation and a localized title. ReleaseNotes has a private
 * setter, so the notes are fixed once the instance is built, while Title is re-read from the
 * inherited language service on each access.
 */
using Valmetra.Photo3DStudio.Core.Models;
using Valmetra.Photo3DStudio.Localization.ViewModels;
using Catel.Data;
using Catel.Services;

namespace Valmetra.Photo3DStudio.Core.ViewModels
{
    public class UpdateAppDialogViewModel : LocalizedViewModelBase
    {
        public UpdateAppDialogViewModel(ReleaseNotesModel releaseNotes, ILanguageService languageService)
            : base(languageService)
        {
            ReleaseNotes = releaseNotes;
        }

        public override string Title => LanguageService.GetString("Application update");

        public ReleaseNotesModel ReleaseNotes
        {
            get { return GetValue<ReleaseNotesModel>(ReleaseNotesProperty); }
            private set { SetValue(ReleaseNotesProperty, value); }
        }

        public static readonly PropertyData ReleaseNotesProperty = RegisterProperty(nameof(ReleaseNotes), typeof (ReleaseNotesModel));
    }
}
