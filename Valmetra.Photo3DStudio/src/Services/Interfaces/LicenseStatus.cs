/*
 * Outcomes of loading the installed licence, from missing to valid or expired.
 */
namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public enum LicenseStatus
    {
        Missing,
        Invalid,
        ConversionFailed,
        Legacy,
        Valid,
        Expired,
    }
}
