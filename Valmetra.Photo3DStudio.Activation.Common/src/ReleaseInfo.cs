/*
 * Release record with a version, a UTC publish date, and English and Russian notes.
 * GetContentForCulture chooses between the two notes.
 */
using System;
using System.Globalization;

namespace Valmetra.Photo3DStudio.Activation.Common
{
    public class ReleaseInfo
    {
        public string? Version { get; set; }
        public DateTime DatePublishedUtc { get; set; }
        public string? EnglishContent { get; set; }
        public string? RussianContent { get; set; }

        public string? GetContentForCulture(CultureInfo cultureInfo)
        {
            // Only the exact name ru-RU selects Russian, so neutral ru or any other culture gets
            // English. A null note is returned as it is.
            return cultureInfo.ToString() == "ru-RU" ? RussianContent : EnglishContent;
        }
    }
}
