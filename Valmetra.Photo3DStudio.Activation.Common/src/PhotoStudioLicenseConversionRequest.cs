/*
 * Request to convert a signed legacy license. Both properties are Required, but AllowEmptyStrings
 * only affects the string-typed UserLanguage.
 */
using System.ComponentModel.DataAnnotations;

namespace Valmetra.Photo3DStudio.Activation.Common
{
    public class PhotoStudioLicenseConversionRequest
    {
        [Required(AllowEmptyStrings = false)]
        public LegacyLicenseInfoAndSignature? LegacyLicenseInfoAndSignature { get; set; }

        [Required(AllowEmptyStrings = false)]
        public string? UserLanguage { get; set; }
    }
}
