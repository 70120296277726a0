/*
 * Contract for the installed licence: load it and get a LicenseStatus; clear, update or save a
 * token; read the active licence and the Pro flag; get the machine id; and close the application
 * when no licence is loaded.
 */
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Activation.Common;

namespace Valmetra.Photo3DStudio.Services.Interfaces
{
    public interface ISoftwareActivationService
    {
        LicenseInfo? ActiveLicense { get; }

        bool IsProLicensed { get; }

        Task<LicenseStatus> LoadInstalledLicenseAsync();

        Task ClearLicenseAsync();

        Task UpdateInstalledLicenseAsync();

        Task SaveLicenseAsync(string token);

        void ExitApplicationIfNoLicenseLoaded();

        string GetMachineId();

        /// <summary>
        /// Throws a SecurityTokenException when the token is not valid.
        /// </summary>
        void ValidateToken(string token);
    }
}
