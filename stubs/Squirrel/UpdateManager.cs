// Stand-in for Squirrel's UpdateManager (the package is not served). CheckForUpdate reads the
// release list (the RELEASES file at the given URL or folder) and compares it with the running
// program's version. The installer is not rebuilt: UpdateApp reports its progress and returns the
// newest release without downloading or installing anything.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;

namespace Squirrel
{
    public class UpdateManager : IDisposable
    {
        private readonly string _urlOrPath;
        private readonly HttpClient _httpClient = new HttpClient();

        public UpdateManager(string urlOrPath)
        {
            _urlOrPath = urlOrPath;
        }

        public async Task<UpdateInfo> CheckForUpdate()
        {
            string releases = await ReadReleaseListAsync().ConfigureAwait(false);
            ReleaseEntry current = GetCurrentRelease();
            List<ReleaseEntry> toApply = releases
                .Split('\n')
                .Select(ReleaseEntry.ParseLine)
                .Where(entry => entry != null && (current == null || Normalize(entry.Version.Version) > Normalize(current.Version.Version)))
                .OrderBy(entry => Normalize(entry.Version.Version))
                .ToList();
            return new UpdateInfo(current, toApply);
        }

        /// <summary>Returns the newest release to apply (null when there is none); installs nothing.</summary>
        public async Task<ReleaseEntry> UpdateApp(Action<int> progress = null)
        {
            progress?.Invoke(0);
            UpdateInfo updateInfo = await CheckForUpdate().ConfigureAwait(false);
            progress?.Invoke(100);
            return updateInfo.ReleasesToApply.LastOrDefault();
        }

        public void Dispose()
        {
            _httpClient.Dispose();
        }

        private async Task<string> ReadReleaseListAsync()
        {
            if (Uri.TryCreate(_urlOrPath, UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return await _httpClient.GetStringAsync(_urlOrPath.TrimEnd('/') + "/RELEASES").ConfigureAwait(false);
            }

            return await File.ReadAllTextAsync(Path.Combine(_urlOrPath, "RELEASES")).ConfigureAwait(false);
        }

        private static ReleaseEntry GetCurrentRelease()
        {
            Assembly entryAssembly = Assembly.GetEntryAssembly();
            Version version = entryAssembly?.GetName().Version;
            return version == null ? null : new ReleaseEntry(entryAssembly.GetName().Name, version);
        }

        private static Version Normalize(Version version)
        {
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));
        }
    }
}
