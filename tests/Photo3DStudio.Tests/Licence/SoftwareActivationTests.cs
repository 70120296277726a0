/*
 * Tests the licence checks of the software activation service on a private Catel service locator
 * that holds the configuration services, a recording navigation service and the activation
 * service. Each test first clears any stored licence. The first test checks that a missing licence
 * asks the navigation service to close the application exactly once. The second checks that a
 * token signed with a fresh random key is reported invalid and rejected by ValidateToken. The
 * third builds the continuous shooting process with recording proxies for every other service and
 * expects one information message and no other call.
 */
using System;
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Reflection;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Catel.Configuration;
using Catel.IoC;
using Catel.Services;
using Microsoft.IdentityModel.Tokens;
using Valmetra.Photo3DStudio.CameraControl.Services.Interfaces;
using Valmetra.Photo3DStudio.Core.Models;
using Valmetra.Photo3DStudio.Core.ProjectManagement.Models;
using Valmetra.Photo3DStudio.DeviceDiscovery.Services.Interfaces;
using Valmetra.Photo3DStudio.Services;
using Valmetra.Photo3DStudio.Services.Export.Interfaces;
using Valmetra.Photo3DStudio.Services.Interfaces;
using Valmetra.Photo3DStudio.Services.Localization.Interfaces;
using Valmetra.Photo3DStudio.Services.ProjectManagement.Interfaces;
using Xunit;

namespace Photo3DStudio.Tests.Licence
{
    /// <summary>
    /// The "Program" collection is defined in ProgramHost with parallelization off, so these tests
    /// run one after another with the other tests that share the stored configuration.
    /// </summary>
    [Collection("Program")]
    public sealed class SoftwareActivationTests
    {
        private readonly RecordingNavigationService _navigationService = new RecordingNavigationService();
        /// <summary>
        /// xUnit builds the class once per test, so each test gets a fresh locator and a fresh
        /// navigation recorder whose close count starts at zero.
        /// </summary>
        private readonly ServiceLocator _serviceLocator = new ServiceLocator();
        private readonly ISoftwareActivationService _service;

        public SoftwareActivationTests()
        {
            // Registered as ApplicationInitializationService.RegisterServices does; the navigation
            // service records the request to close the application.
            var serviceLocator = _serviceLocator;
            serviceLocator.RegisterType<IConfigurationService, ConfigurationService>();
            serviceLocator.RegisterType<IApplicationConfigurationProviderService, ApplicationConfigurationProviderService>();
            serviceLocator.RegisterInstance<INavigationService>(_navigationService);
            serviceLocator.RegisterType<ISoftwareActivationService, SoftwareActivationService>();
            // Resolved only after every registration above, so its constructor dependencies can be
            // filled from this locator.
            _service = serviceLocator.ResolveType<ISoftwareActivationService>();
        }

        [Fact]
        public async Task WithoutAStoredLicenceTheApplicationCloses()
        {
            // Clearing first removes any licence left by an earlier test or run, so the load below
            // can only report Missing.
            await _service.ClearLicenseAsync();

            Assert.Equal(LicenseStatus.Missing, await _service.LoadInstalledLicenseAsync());
            _service.ExitApplicationIfNoLicenseLoaded();

            // Exactly one close request is expected: the exit call reaches the recording
            // navigation service once when no licence is loaded.
            Assert.Equal(1, _navigationService.CloseCount);
            Assert.False(_service.IsProLicensed);
        }

        [Fact]
        public async Task ATokenNotSignedByTheVendorIsRefused()
        {
            // The claims look valid (this machine's id, a Pro plan, 30 days until expiry), but the
            // token is signed with a random 32-byte HMAC-SHA256 key, so only the signature can
            // make it fail.
            var token = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
                claims: new[] { new Claim("machineId", _service.GetMachineId()), new Claim("limitsPlanName", "Pro") },
                expires: DateTime.UtcNow.AddDays(30),
                signingCredentials: new SigningCredentials(new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32)), SecurityAlgorithms.HmacSha256)));
            // Stored through the service itself, so LoadInstalledLicenseAsync reads this token
            // back as the installed licence.
            await _service.SaveLicenseAsync(token);

            Assert.Equal(LicenseStatus.Invalid, await _service.LoadInstalledLicenseAsync());
            // ThrowsAny also accepts subclasses of SecurityTokenException, such as a signature
            // validation failure, not only that exact type.
            Assert.ThrowsAny<SecurityTokenException>(() => _service.ValidateToken(token));
            Assert.Null(_service.ActiveLicense);
            Assert.False(_service.IsProLicensed);

            // Cleared again so the refused token is not left stored for later tests.
            await _service.ClearLicenseAsync();
        }

        [Fact]
        public async Task ContinuousShootingRefusesWithoutAProLicence()
        {
            // Every other service of the process records its calls; the refusal must be its only call.
            var services = new[]
            {
                typeof(ICameraManagerService), typeof(ILanguageServiceExtended), typeof(IValmetraDevicesManagerService), typeof(ITurntableControlStateManager),
                typeof(ICraneControlStateManager), typeof(IPhotoSetContentManagerService), typeof(IProductCodeProviderService),
                typeof(IExportBackgroundProcessRunnerService), typeof(IProjectsSavePointService), typeof(IMessageService)
            }.ToDictionary(type => type, type => (RecordingService)DispatchProxy.Create(type, typeof(RecordingService)));
            foreach (var service in services)
            {
                // Each proxy is registered under its interface type, so whatever resolves one of
                // these interfaces from this locator gets a recorder instead of a real service.
                _serviceLocator.RegisterInstance(service.Key, service.Value);
            }

            // Start() hands the process to the program's process list.
            ProgramHost.Resolve<IBackgroundProcessManagerService>();

            await _service.ClearLicenseAsync();
            await _service.LoadInstalledLicenseAsync();
            // Starts the process on an empty PhotoSet after the licence was cleared and loaded, so
            // the service holds no licence when the process checks it.
            var process = _serviceLocator.ResolveType<ContinuousPhotoShootingBackgroundProcess.Factory>().StartNew(new PhotoSet());
            // WaitAsync throws a TimeoutException if the process task has not finished within ten
            // seconds, which fails the test instead of hanging it.
            await process.Task.WaitAsync(TimeSpan.FromSeconds(10));

            // The calls of all proxies are flattened into one sequence. The expected entry uses
            // the recorder's format: the method name, then the arguments joined by ", ", here the
            // message and an empty caption.
            Assert.Equal(new[] { "ShowInformationAsync(This feature is only available with Pro license, )" }, services.Values.SelectMany(s => s.Calls));
        }

        /// <summary>
        /// Records each call; returns a completed task, or the default value.
        /// </summary>
        public class RecordingService : DispatchProxy
        {
            /// <summary>
            /// ConcurrentQueue lets calls from any thread be enqueued without a lock, and it keeps
            /// them in arrival order.
            /// </summary>
            public ConcurrentQueue<string> Calls { get; } = new ConcurrentQueue<string>();

            /// <summary>
            /// DispatchProxy routes every interface method of the proxy here, so one recorder
            /// serves all ten interfaces.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args)
            {
                // string.Join writes null arguments as empty text, so a null argument leaves
                // nothing after its comma.
                Calls.Enqueue($"{targetMethod.Name}({string.Join(", ", args)})");
                var type = targetMethod.ReturnType;
                if (type == typeof(Task))
                {
                    return Task.CompletedTask;
                }

                // For Task<T>, Task.FromResult<T> is built by reflection and called with null.
                // Reflection turns null into the default value for a value-type T, so Task<bool>
                // completes with false. Other value types get a default instance, such as 0 for
                // int. Void and reference types get null.
                return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Task<>)
                    ? typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(type.GenericTypeArguments).Invoke(null, new object[] { null })
                    : type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
            }
        }

        private sealed class RecordingNavigationService : INavigationService
        {
            public int CloseCount { get; private set; }

            /// <summary>
            /// Counts close requests instead of closing anything, so the test process keeps
            /// running.
            /// </summary>
            public void CloseApplication() => CloseCount++;
        }
    }
}
