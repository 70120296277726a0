/*
 * Builds a fixed list of release entries for display. Each entry pairs a version label with that
 * release's text in the configured preferred culture.
 */
namespace Valmetra.Photo3DStudio.Core.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Catel.MVVM;
    using Valmetra.Photo3DStudio.Core.Models;
    using Valmetra.Photo3DStudio.Services.Interfaces;

    public class ReleaseNotesViewModel : ViewModelBase
    {
        public ReleaseNotesViewModel(ReleaseNotesModel releaseNotes, IApplicationConfigurationProviderService configurationProviderService)
        {
            // Built once in the constructor, so a later change of preferred culture does not
            // refresh the list. Each version label gains a trailing colon, e.g. version X becomes
            // "X:".
            Releases = new ObservableCollection<ReleaseInfoLocalized>(releaseNotes.Releases
                .Select(release =>
                    new ReleaseInfoLocalized
                    {
                        Version = $"{release.Version}:",
                        Content = release.GetContentForCulture(configurationProviderService.Configuration.Application.PreferredCulture),
                    }));
        }

        /// <summary>
        /// Plain display record without change notification; its values are set only when the list
        /// is built.
        /// </summary>
        public class ReleaseInfoLocalized
        {
            public string Version { get; set; }

            public string Content { get; set; }
        }

        public ObservableCollection<ReleaseInfoLocalized> Releases { get; }
    }
}
