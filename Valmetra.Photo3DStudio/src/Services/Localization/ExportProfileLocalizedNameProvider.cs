/*
 * Maps an export profile type to its display name. It compares the type against six known profile
 * types and passes a fixed English key to the language service, which returns the translated text
 * for the current language.
 */
using System;
using Catel.Services;
using Valmetra.Photo3DStudio.Export.Profiles.Models;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;

namespace Valmetra.Photo3DStudio.Services.Localization
{
    internal class ExportProfileLocalizedNameProvider : IExportProfileLocalizedNameProvider
    {
        private readonly ILanguageService _languageService;

        public ExportProfileLocalizedNameProvider(ILanguageService languageService)
        {
            _languageService = languageService;
        }

        /// <summary>
        /// The checks use exact type equality, so a subclass of one of these profile types matches
        /// none of them and falls through to an empty string.
        /// </summary>
        public string GetExportProfileName(Type exportProfileType)
        {
            if (exportProfileType == typeof(OriginalImagesExportProfile))
            {
                // The English text is itself the lookup key, so changing it here also requires a
                // matching entry in the translations.
                return _languageService.GetString("Original images");
            }

            if (exportProfileType == typeof(ProcessedImagesExportProfile))
            {
                return _languageService.GetString("Processed images");
            }

            if (exportProfileType == typeof(HtmlPlayerExportProfile))
            {
                return _languageService.GetString("HTML player");
            }

            if (exportProfileType == typeof(PhotoSetToVideoExportProfile))
            {
                return _languageService.GetString("Video");
            }

            if (exportProfileType == typeof(PhotoSetToCloudExportProfile))
            {
                return _languageService.GetString("Cloud upload");
            }

            if(exportProfileType == typeof(ImageAtlasExportProfile))
            {
                return _languageService.GetString("Images grid");
            }

            // An empty string, not null, tells the caller that no name is known for the type.
            return string.Empty;
        }
    }
}
