// Stands in for the vendor's licence server (the activation web service of Activation.Common's ActivationServiceClient)
// and ALWAYS REFUSES: it holds no users, codes or signing key and never issues a licence token.
// It listens on 127.0.0.1 only and answers every endpoint of the client in its JSON format;
// its Releases answer lists the releases of the JSON file it is started with.
// Run: dotnet run --project stubs/LicenseServer -- <releases.json>
using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Valmetra.Photo3DStudio.Activation.Common;

namespace LicenseServer
{
    public sealed class LicenseServerStandIn : IDisposable
    {
        private static readonly JsonSerializerOptions JsonOptions = new JsonSerializerOptions { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

        private readonly HttpListener _listener = new HttpListener();
        private readonly string _releasesFile;

        /// <param name="releasesFile">JSON array of releases ({version, datePublishedUtc, englishContent, russianContent}).</param>
        public LicenseServerStandIn(string releasesFile)
        {
            _releasesFile = releasesFile;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            BaseUri = new Uri($"http://127.0.0.1:{port}/");
            _listener.Prefixes.Add(BaseUri.ToString());
            _listener.Start();
            Task.Run(ServeAsync);
        }

        public Uri BaseUri { get; }

        public static void Main(string[] args)
        {
            using (var server = new LicenseServerStandIn(args.Length > 0 ? args[0] : "releases.json"))
            {
                Console.WriteLine($"Licence server stand-in (always refuses) at {server.BaseUri}; press Enter to stop.");
                Console.ReadLine();
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private async Task ServeAsync()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }

                try
                {
                    Answer(context);
                }
                catch (Exception)
                {
                    context.Response.StatusCode = (int)HttpStatusCode.InternalServerError;
                }
                context.Response.Close();
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            switch (request.HttpMethod + " " + request.Url.AbsolutePath.Trim('/'))
            {
                case "POST Users/RegisterEmail":
                    // The reply is a bare status. It sends no mail, so a well-formed address fails there.
                    var registration = Read<PhotoStudioRegistrationRequest>(request);
                    Write(context, MailAddress.TryCreate(registration?.Email, out _) ? RegistrationStatus.ErrorSendingEmail : RegistrationStatus.ErrorParsingEmail);
                    break;
                case "POST Users/VerifyCodeAndGetLicense":
                    Read<VerificationCodeRequest>(request);
                    Refuse(context, RegistrationStatus.ErrorInvalidCode); // it has sent no code
                    break;
                case "POST Users/ActivateAndGetLicense":
                    Read<PhotoStudioActivationRequest>(request);
                    Refuse(context, RegistrationStatus.ErrorUserNotFound); // it holds no accounts
                    break;
                case "POST Users/ConvertLicense":
                    Read<PhotoStudioLicenseConversionRequest>(request);
                    Refuse(context, RegistrationStatus.ErrorInvalidSignature); // it holds no key to check one
                    break;
                case "GET Users/UpdateLicense":
                    Refuse(context, RegistrationStatus.ErrorUserNotFound); // no token was issued, so none names a user
                    break;
                case "GET Users/GetUserInfo":
                    context.Response.StatusCode = (int)HttpStatusCode.Unauthorized;
                    break;
                case "GET Releases":
                    Write(context, JsonSerializer.Deserialize<ReleaseInfo[]>(File.ReadAllText(_releasesFile), JsonOptions));
                    break;
                default:
                    context.Response.StatusCode = (int)HttpStatusCode.NotFound;
                    break;
            }
        }

        private static T Read<T>(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return JsonSerializer.Deserialize<T>(reader.ReadToEnd(), JsonOptions);
        }

        private static void Refuse(HttpListenerContext context, RegistrationStatus status)
        {
            Write(context, new PhotoStudioRegistrationResponse { Status = status });
        }

        private static void Write<T>(HttpListenerContext context, T value)
        {
            var body = JsonSerializer.SerializeToUtf8Bytes(value, JsonOptions);
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
