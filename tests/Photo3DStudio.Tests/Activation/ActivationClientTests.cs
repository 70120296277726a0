/*
 * Runs ActivationServiceClient against a LicenseServerStandIn started on a temporary releases
 * file. The tests check how each request is answered when no user, code or token is known, and how
 * failed replies reach the caller. xUnit builds a new instance for every test, so each test gets
 * its own file, server and client, and Dispose stops the server before deleting the file.
 * Registration, verification, activation and conversion replies come back as raw JSON strings and
 * are parsed here, while GetUpdatedLicenseInfo and GetUserInfo return parsed objects or null.
 */
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using LicenseServer;
using Valmetra.Photo3DStudio.Activation.Common;
using Xunit;

namespace Photo3DStudio.Tests.Activation
{
    public sealed class ActivationClientTests : IDisposable
    {
        private readonly string _releasesFile = Path.GetTempFileName();
        private readonly LicenseServerStandIn _server;
        private readonly ActivationServiceClient _client;

        public ActivationClientTests()
        {
            // Two releases, newest first; GetReleasesReturnsTheReleasesTheServerWasGiven expects
            // the same order back and reads both language texts of the second entry.
            File.WriteAllText(_releasesFile, "[{\"version\":\"2.1.0\",\"datePublishedUtc\":\"2026-03-01T00:00:00Z\",\"englishContent\":\"Fixes\",\"russianContent\":\"Исправления\"}," +
                                             "{\"version\":\"2.0.0\",\"datePublishedUtc\":\"2026-01-15T00:00:00Z\",\"englishContent\":\"First\",\"russianContent\":\"Первый\"}]");
            _server = new LicenseServerStandIn(_releasesFile);
            _client = new ActivationServiceClient(_server.BaseUri);
        }

        public void Dispose()
        {
            _server.Dispose();
            // File.Delete does not throw for a missing file, so this also works after
            // ServerErrorOrNonSuccessReplyGivesNull has already deleted it.
            File.Delete(_releasesFile);
        }

        [Fact]
        public async Task RegistrationIsRefusedWithABareStatus()
        {
            // PostRegistrationInfo returns the reply body as a string, which here holds a bare
            // RegistrationStatus value rather than an object.
            async Task<RegistrationStatus> Register(string email) => JsonSerializer.Deserialize<RegistrationStatus>(
                await _client.PostRegistrationInfo(new PhotoStudioRegistrationRequest { Email = email, UserName = "Ann", MachineId = "m1", UserLanguage = "en" }));

            // A well-formed address gets past parsing and is refused at the sending step, while a
            // malformed one is refused at parsing.
            Assert.Equal(RegistrationStatus.ErrorSendingEmail, await Register("ann@example.com"));
            Assert.Equal(RegistrationStatus.ErrorParsingEmail, await Register("not an address"));
        }

        [Fact]
        public async Task LicenceRequestsAreRefusedWithoutAToken()
        {
            // These replies are objects with camelCase property names, unlike the bare status that
            // registration returns.
            var options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
            PhotoStudioRegistrationResponse Parse(string content) => JsonSerializer.Deserialize<PhotoStudioRegistrationResponse>(content, options);

            var verified = Parse(await _client.PostVerifyCode(new VerificationCodeRequest { Code = Guid.NewGuid().ToString(), UserLanguage = "en" }));
            var activated = Parse(await _client.PostActivationInfo(new PhotoStudioActivationRequest { Email = "ann@example.com", Password = "password1", MachineId = "m1", UserLanguage = "en" }));
            // The legacy licence bytes come from LegacyLicenseInfo(7, machine id), paired with a
            // 64-byte signature that the server refuses.
            var converted = Parse(await _client.PostLicenseInfo(new PhotoStudioLicenseConversionRequest
            {
                LegacyLicenseInfoAndSignature = new LegacyLicenseInfoAndSignature(await new LegacyLicenseInfo(7, "m1").ToBytesArrayAsync(), new byte[64]),
                UserLanguage = "en"
            }));
            var updated = await _client.GetUpdatedLicenseInfo("some-token");

            Assert.Equal(RegistrationStatus.ErrorInvalidCode, verified.Status);
            Assert.Equal(RegistrationStatus.ErrorUserNotFound, activated.Status);
            Assert.Equal(RegistrationStatus.ErrorInvalidSignature, converted.Status);
            Assert.Equal(RegistrationStatus.ErrorUserNotFound, updated.Status);
            // No refusal carries a token, and GetUserInfo gives null rather than a response with
            // an error status.
            Assert.All(new[] { verified, activated, converted, updated }, r => Assert.Null(r.Token));
            Assert.Null(await _client.GetUserInfo("some-token"));
        }

        [Fact]
        public async Task GetReleasesReturnsTheReleasesTheServerWasGiven()
        {
            var releases = await _client.GetReleases();

            Assert.Equal(new[] { "2.1.0", "2.0.0" }, Array.ConvertAll(releases, r => r.Version));
            Assert.Equal(new DateTime(2026, 3, 1), releases[0].DatePublishedUtc);
            // The full culture name "ru-RU" selects the Russian text while the neutral "ru" falls
            // back to English, so matching is not by two-letter language alone.
            Assert.Equal("Первый", releases[1].GetContentForCulture(new System.Globalization.CultureInfo("ru-RU")));
            Assert.Equal("First", releases[1].GetContentForCulture(new System.Globalization.CultureInfo("ru")));
        }

        [Fact]
        public async Task ServerErrorOrNonSuccessReplyGivesNull()
        {
            File.Delete(_releasesFile);
            Assert.Null(await _client.GetReleases()); // 500: the releases file is gone

            var lost = new ActivationServiceClient(new Uri(_server.BaseUri, "elsewhere/")); // 404 on every call
            Assert.Null(await lost.PostRegistrationInfo(new PhotoStudioRegistrationRequest { Email = "ann@example.com" }));
            Assert.Null(await lost.PostVerifyCode(new VerificationCodeRequest()));
            Assert.Null(await lost.PostActivationInfo(new PhotoStudioActivationRequest()));
            Assert.Null(await lost.PostLicenseInfo(new PhotoStudioLicenseConversionRequest()));
            Assert.Null(await lost.GetUpdatedLicenseInfo("some-token"));
        }
    }
}
