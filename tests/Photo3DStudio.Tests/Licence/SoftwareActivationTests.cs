using System;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Catel.Configuration;
using Catel.IoC;
using Catel.Services;
using Microsoft.IdentityModel.Tokens;
using Valmetra.Photo3DStudio.Services;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Xunit;

namespace Photo3DStudio.Tests.Licence
{
    public sealed class SoftwareActivationTests
    {
        private readonly RecordingNavigationService _navigationService = new RecordingNavigationService();
        private readonly ISoftwareActivationService _service;

        public SoftwareActivationTests()
        {
            // Registered as ApplicationInitializationService.RegisterServices does; the navigation
            // service records the request to close the application.
            var serviceLocator = new ServiceLocator();
            serviceLocator.RegisterType<IConfigurationService, ConfigurationService>();
            serviceLocator.RegisterType<IApplicationConfigurationProviderService, ApplicationConfigurationProviderService>();
            serviceLocator.RegisterInstance<INavigationService>(_navigationService);
            serviceLocator.RegisterType<ISoftwareActivationService, SoftwareActivationService>();
            _service = serviceLocator.ResolveType<ISoftwareActivationService>();
        }

        [Fact]
        public async Task WithoutAStoredLicenceTheApplicationCloses()
        {
            await _service.ClearLicenseAsync();

            Assert.Equal(LicenseStatus.Missing, await _service.LoadInstalledLicenseAsync());
            _service.ExitApplicationIfNoLicenseLoaded();

            Assert.Equal(1, _navigationService.CloseCount);
            Assert.False(_service.IsProLicensed);
        }

        [Fact]
        public async Task ATokenNotSignedByTheVendorIsRefused()
        {
            var token = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
                claims: new[] { new Claim("machineId", _service.GetMachineId()), new Claim("limitsPlanName", "Pro") },
                expires: DateTime.UtcNow.AddDays(30),
                signingCredentials: new SigningCredentials(new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32)), SecurityAlgorithms.HmacSha256)));
            await _service.SaveLicenseAsync(token);

            Assert.Equal(LicenseStatus.Invalid, await _service.LoadInstalledLicenseAsync());
            Assert.ThrowsAny<SecurityTokenException>(() => _service.ValidateToken(token));
            Assert.Null(_service.ActiveLicense);
            Assert.False(_service.IsProLicensed);

            await _service.ClearLicenseAsync();
        }

        private sealed class RecordingNavigationService : INavigationService
        {
            public int CloseCount { get; private set; }

            public void CloseApplication() => CloseCount++;
        }
    }
}
