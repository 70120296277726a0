// Stand-in for the cloud SDK's client (the SDK is not served): each call is one HTTP request
// over the HttpClient it is given (which carries the caller's authorization header):
//   POST {base}/photosets                          JSON InitiateUploadRequest -> JSON InitiateUploadResponse
//   PUT  {base}/photosets/{id}/frames/{row}/{col}  the image bytes
//   POST {base}/photosets/{id}/finish
// A status other than success throws HttpRequestException.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Valmetra
{
    public class ValmetraClient
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web)
        {
            Converters = { new JsonStringEnumConverter() }
        };

        private readonly string _baseUrl;
        private readonly HttpClient _httpClient;

        public ValmetraClient(string baseUrl, HttpClient httpClient)
        {
            _baseUrl = baseUrl.TrimEnd('/');
            _httpClient = httpClient;
        }

        public async Task<InitiateUploadResponse> InitiateUploadAsync(InitiateUploadRequest request)
        {
            using HttpResponseMessage response = await _httpClient
                .PostAsJsonAsync($"{_baseUrl}/photosets", request, JsonOptions).ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<InitiateUploadResponse>(JsonOptions).ConfigureAwait(false);
        }

        public async Task UploadFrameAsync(UploadFrameRequest request)
        {
            using var content = new ByteArrayContent(request.ImageBytes);
            content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            using HttpResponseMessage response = await _httpClient
                .PutAsync($"{_baseUrl}/photosets/{Uri.EscapeDataString(request.PhotoSetId)}/frames/{request.Row}/{request.Column}", content)
                .ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
        }

        public async Task FinishUploadAsync(UploadFinishRequest request)
        {
            using HttpResponseMessage response = await _httpClient
                .PostAsync($"{_baseUrl}/photosets/{Uri.EscapeDataString(request.PhotoSetId)}/finish", null)
                .ConfigureAwait(false);
            response.EnsureSuccessStatusCode();
        }
    }
}
