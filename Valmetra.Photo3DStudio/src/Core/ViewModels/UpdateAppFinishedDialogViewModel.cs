/*
 * Backs a dialog that presents release notes together with a message naming the version of the
 * given release entry and asking for a restart. Message is a get-only property built once in the
 * constructor from the current catalog, so it keeps the language active at creation. Title, by
 * contrast, is re-read from the language service on each access.
 */
using Valmetra.Photo3DStudio.Core.Models;
using Valmetra.Photo3DStudio.Localization.ViewModels;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;
using Squirrel;

namespace Valmetra.Photo3DStudio.Core.ViewModels
{
    /// <summary>
    /// Informs the user that update has been installed successfully but requires application restart
    /// </summary>
    public sealed class UpdateAppFinishedDialogViewModel : LocalizedViewModelBase
    {
        public UpdateAppFinishedDialogViewModel(ReleaseNotesModel releaseNotes, IReleaseEntry releaseEntry, ILanguageServiceExtended languageService) : base(languageService)
        {
            ReleaseNotes = releaseNotes;
            Message = languageService.CurrentCatalog.GetString("Photo3DStudio {0} has been successfully installed. Please restart the application for changes to take effect.",
                                                               releaseEntry.Version.Version);
        }

        public override string Title => LanguageService.GetString("Update installed");

        public ReleaseNotesModel ReleaseNotes { get; }
        public string Message { get;  }
    }
}
