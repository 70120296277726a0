/*
 * Manages the installed licence. LoadInstalledLicenseAsync reads the token file, checks its
 * signature and machine id, and sets ActiveLicense, which IsProLicensed and
 * ExitApplicationIfNoLicenseLoaded read. When only a former-format licence file exists, it has the
 * activation service convert that file first. Both the conversion and UpdateInstalledLicenseAsync
 * validate a new token before SaveLicenseAsync writes it, then reload, so ActiveLicense is read
 * again from the saved file.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Catel.Services;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Win32;
using Valmetra.Photo3DStudio.Activation.Common;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Serilog;

namespace Valmetra.Photo3DStudio.Services
{
    /// <summary>
    /// Keeps the licence token under the application data folder. A token counts only when its
    /// signature validates against the vendor's signing keys; a licence of the former format is
    /// exchanged for a token by the activation service.
    /// </summary>
    public class SoftwareActivationService : ISoftwareActivationService
    {
        /// <summary>
        /// The vendor's public signing keys are not part of this repository, so no token validates
        /// in this build.
        /// </summary>
        private static readonly IReadOnlyCollection<SecurityKey> VendorSigningKeys = Array.Empty<SecurityKey>();

        /// <summary>
        /// System.Text.Json matches names case-sensitively by default, so the legacy file and the
        /// service response need camelCase keys, or their properties stay unset.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

        private readonly INavigationService _navigationService;
        private readonly IApplicationConfigurationProviderService _configurationProvider;
        private readonly IActivationServiceClient _activationServiceClient;
        private readonly string _licensePath;
        private readonly string _legacyLicensePath;

        public SoftwareActivationService(INavigationService navigationService, IApplicationConfigurationProviderService configurationProvider)
        {
            _navigationService = navigationService;
            _configurationProvider = configurationProvider;
            _activationServiceClient = new ActivationServiceClient(new Uri("https://activation.vendor.example"));
            var directory = Catel.IO.Path.GetApplicationDataDirectory();
            _licensePath = Path.Combine(directory, "license.jwt");
            _legacyLicensePath = Path.Combine(directory, "license.dat");
        }

        public LicenseInfo? ActiveLicense { get; private set; }

        /// <summary>
        /// True only for the plan name exactly "Pro" (case-sensitive) with an expiry later than
        /// now; with no licence, the null-conditional makes the comparison false and the expiry is
        /// never read.
        /// </summary>
        public bool IsProLicensed => ActiveLicense?.LimitsPlanName == "Pro" && ActiveLicense.ExpirationDateTimeUtc > DateTimeOffset.UtcNow;

        public async Task<LicenseStatus> LoadInstalledLicenseAsync()
        {
            // Cleared first, so every outcome other than Valid or Expired leaves no active
            // licence, even if one was loaded before.
            ActiveLicense = null;
            if (!File.Exists(_licensePath))
            {
                // The new-format file takes precedence: the legacy file is only converted when
                // license.jwt is absent.
                return File.Exists(_legacyLicensePath) ? await ConvertLegacyLicenseAsync().ConfigureAwait(false) : LicenseStatus.Missing;
            }

            LicenseInfo license;
            try
            {
                // Trim drops surrounding whitespace such as a trailing newline; any parse or
                // signature failure thrown by ReadLicense becomes Invalid.
                license = ReadLicense((await File.ReadAllTextAsync(_licensePath).ConfigureAwait(false)).Trim());
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Installed licence is not valid");
                return LicenseStatus.Invalid;
            }

            // GetMachineId never returns null, so a token without a machineId claim never matches
            // and loads as Invalid, just like a token for another machine.
            if (license.MachineId != GetMachineId())
            {
                Log.Warning("Installed licence belongs to machine {MachineId}", license.MachineId);
                return LicenseStatus.Invalid;
            }

            ActiveLicense = license;
            // Expired only when the expiry is strictly before now; an expired licence still
            // becomes active, so UpdateInstalledLicenseAsync can send its token and
            // ExitApplicationIfNoLicenseLoaded leaves the application open.
            return license.ExpirationDateTimeUtc < DateTimeOffset.UtcNow ? LicenseStatus.Expired : LicenseStatus.Valid;
        }

        public Task ClearLicenseAsync()
        {
            ActiveLicense = null;
            // File.Delete does not throw for a missing file, so clearing works with either file,
            // both, or neither present.
            File.Delete(_licensePath);
            File.Delete(_legacyLicensePath);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Replaces the installed token with the one the activation service issues for it; the
        /// installed one stays when the service gives none.
        /// </summary>
        public async Task UpdateInstalledLicenseAsync()
        {
            if (ActiveLicense == null)
            {
                return;
            }

            // An exception thrown by this request is outside the try below and reaches the caller.
            var response = await _activationServiceClient.GetUpdatedLicenseInfo(ActiveLicense.TokenString).ConfigureAwait(false);
            if (response?.Status != RegistrationStatus.LicenseUpdated || string.IsNullOrWhiteSpace(response.Token))
            {
                Log.Warning("Licence not updated, server status {Status}", response?.Status);
                return;
            }

            try
            {
                // Validating first keeps a token that fails the check out of the file. The reload
                // can still end as Invalid, for example when the new token names another machine,
                // which leaves no active licence.
                ValidateToken(response.Token);
                await SaveLicenseAsync(response.Token).ConfigureAwait(false);
                await LoadInstalledLicenseAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Updated licence token refused");
            }
        }

        public Task SaveLicenseAsync(string token)
        {
            // Overwrites the token file without validating or reloading; callers in this class
            // validate first and then call LoadInstalledLicenseAsync.
            return File.WriteAllTextAsync(_licensePath, token);
        }

        public void ExitApplicationIfNoLicenseLoaded()
        {
            // Only a missing licence closes the application, and an expired one still counts as
            // loaded, so call this after LoadInstalledLicenseAsync.
            if (ActiveLicense == null)
            {
                Log.Warning("No licence loaded, closing the application");
                _navigationService.CloseApplication();
            }
        }

        /// <summary>
        /// The installation's GUID that Windows keeps in the registry; empty where there is none.
        /// </summary>
        public string GetMachineId()
        {
            return OperatingSystem.IsWindows()
                ? Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null) as string ?? string.Empty
                : string.Empty;
        }

        /// <summary>
        /// Checks the signature only: an expired licence still loads (as Expired) so that it can be
        /// updated.
        /// </summary>
        public void ValidateToken(string token)
        {
            // Only whether this throws matters; the validated principal and token are discarded.
            new JwtSecurityTokenHandler().ValidateToken(token, new TokenValidationParameters
            {
                IssuerSigningKeys = VendorSigningKeys,
                ValidateIssuer = false,
                ValidateAudience = false,
                ValidateLifetime = false,
            }, out _);
        }

        private LicenseInfo ReadLicense(string token)
        {
            // The signature is checked before any claim is read; the JwtSecurityToken constructor
            // below only parses.
            ValidateToken(token);
            var jwt = new JwtSecurityToken(token);
            string Claim(string type) => jwt.Claims.FirstOrDefault(c => c.Type == type)?.Value;

            // Bad or missing claims fall back instead of throwing: version "x" or none gives 0,
            // and an unparsable customerId gives Guid.Empty. ValidTo is the exp claim in UTC, or
            // DateTime.MinValue without one, which loads as Expired.
            return new LicenseInfo
            {
                Version = int.TryParse(Claim("version"), out var version) ? version : 0,
                CustomerId = Guid.TryParse(Claim("customerId"), out var customerId) ? customerId : Guid.Empty,
                MachineId = Claim("machineId"),
                LimitsPlanName = Claim("limitsPlanName"),
                ExpirationDateTimeUtc = new DateTimeOffset(jwt.ValidTo, TimeSpan.Zero),
                TokenString = token,
            };
        }

        private async Task<LicenseStatus> ConvertLegacyLicenseAsync()
        {
            try
            {
                var legacyLicense = JsonSerializer.Deserialize<LegacyLicenseInfoAndSignature>(
                    await File.ReadAllTextAsync(_legacyLicensePath).ConfigureAwait(false), JsonOptions);
                // UserLanguage is the two-letter code of the preferred culture, for example "en"
                // for en-US.
                var content = await _activationServiceClient.PostLicenseInfo(new PhotoStudioLicenseConversionRequest
                {
                    LegacyLicenseInfoAndSignature = legacyLicense,
                    UserLanguage = _configurationProvider.Configuration.Application.PreferredCulture.TwoLetterISOLanguageName
                }).ConfigureAwait(false);
                var response = content == null ? null : JsonSerializer.Deserialize<PhotoStudioRegistrationResponse>(content, JsonOptions);
                if (response?.Status != RegistrationStatus.LicenseConverted)
                {
                    Log.Warning("Legacy licence not converted, server status {Status}", response?.Status);
                    return LicenseStatus.ConversionFailed;
                }

                // The legacy file is deleted only after the new token is validated and saved, so
                // any earlier failure leaves it in place for the next load to retry.
                ValidateToken(response.Token);
                await SaveLicenseAsync(response.Token).ConfigureAwait(false);
                File.Delete(_legacyLicensePath);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Legacy licence conversion failed");
                return LicenseStatus.ConversionFailed;
            }

            // The reload now finds license.jwt, so it reads the new token instead of converting
            // again, and returns Valid, Expired or Invalid.
            return await LoadInstalledLicenseAsync().ConfigureAwait(false);
        }
    }
}
