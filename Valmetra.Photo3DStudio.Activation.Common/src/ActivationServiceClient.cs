/*
 * Calls a remote activation service through one shared HttpClient that the constructor configures.
 * Post methods serialize a request to camelCase JSON and return the raw response text. Get methods
 * fetch JSON, optionally with a bearer token, and deserialize it. Both paths run through two
 * private helpers that turn a non-success status or any thrown exception into null, logging only
 * the exceptions.
 */
using System;
using System.Net.Http;
using System.Net.Security;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

using Serilog;

namespace Valmetra.Photo3DStudio.Activation.Common
{
    public class ActivationServiceClient : IActivationServiceClient
    {
        private readonly HttpClient _httpClient = new HttpClient(new HttpClientHandler());

        public ActivationServiceClient(Uri serviceUri)
        {
            // This assigns a static, process-wide setting, so constructing any instance changes
            // the protocol choice for the whole process, not just for this client.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
            // Relative paths below resolve against this base by standard Uri rules. A base ending
            // in /api/ gives /api/Users/GetUserInfo, but one ending in /api without the slash
            // drops the api segment.
            _httpClient.BaseAddress = serviceUri;
            // A timeout throws inside the helpers and is caught there, so callers see null.
            _httpClient.Timeout = TimeSpan.FromSeconds(15);
            _httpClient.DefaultRequestHeaders.Accept.Clear();
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        /// <summary>
        /// The response body is returned unparsed, and null means a non-success status or a caught
        /// exception.
        /// </summary>
        public async Task<string> PostRegistrationInfo(PhotoStudioRegistrationRequest registrationRequest)
        {
            return await PostJsonAsync("Users/RegisterEmail", registrationRequest);
        }

        public async Task<string> PostVerifyCode(VerificationCodeRequest verificationCodeRequest)
        {
            return await PostJsonAsync("Users/VerifyCodeAndGetLicense", verificationCodeRequest);
        }

        public async Task<string> PostActivationInfo(PhotoStudioActivationRequest activationRequest)
        {
            return await PostJsonAsync("Users/ActivateAndGetLicense", activationRequest);
        }

        public async Task<string> PostLicenseInfo(PhotoStudioLicenseConversionRequest conversionRequest)
        {
            return await PostJsonAsync("Users/ConvertLicense", conversionRequest);
        }

        public async Task<PhotoStudioRegistrationResponse?> GetUpdatedLicenseInfo(string authToken)
        {
            var content = await GetAsync("Users/UpdateLicense", authToken);

            // Name matching is case-sensitive by default, so the service must send camelCase names
            // such as token and status, and Status is read as the enum's number. Malformed JSON
            // throws here, outside the helper's catch.
            var options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
            PhotoStudioRegistrationResponse? response = content == null ? null : JsonSerializer.Deserialize<PhotoStudioRegistrationResponse>(content, options);
            return response;
        }

        public async Task<Photo3DStudioUserInfo?> GetUserInfo(string authToken)
        {
            var content = await GetAsync("Users/GetUserInfo", authToken);

            var options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
            Photo3DStudioUserInfo? userInfo = content == null ? null : JsonSerializer.Deserialize<Photo3DStudioUserInfo>(content, options);
            return userInfo;
        }

        public async Task<ReleaseInfo[]?> GetReleases()
        {
            // No token is passed, but an Authorization header set by an earlier token call stays
            // on the shared client and is sent as well.
            var content = await GetAsync("Releases", null);

            var options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
            ReleaseInfo[]? license = content == null ? null : JsonSerializer.Deserialize<ReleaseInfo[]?>(content, options);

            return license;
        }

        private async Task<string?> PostJsonAsync<TValue>(string uri, TValue value)
        {
            try
            {
                // Names are camelCased, so UserLanguage becomes userLanguage. TValue is the
                // caller's concrete type, so inherited properties are included.
                var options = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
                var json = JsonSerializer.Serialize(value, options);

                using (var requestContent = new StringContent(json, Encoding.UTF8, "application/json"))
                using (var response = await _httpClient.PostAsync(uri, requestContent))
                {
                    if (!response.IsSuccessStatusCode)
                        return null;

                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while performing server request");
                return null;
            }
        }

        private async Task<string?> GetAsync(string uri, string? authToken = null)
        {
            // The token goes into the shared default headers, so it stays on every later request
            // from this instance, including posts. Passing null leaves any earlier token in place.
            if (authToken != null)
                _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);

            try
            {
                using (var response = await _httpClient.GetAsync(uri))
                {
                    if (!response.IsSuccessStatusCode)
                        return null;

                    return await response.Content.ReadAsStringAsync();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Error while performing server request");
                return null;
            }
        }
    }
}
