// Stand-in for Squirrel's IReleaseEntry, ReleaseEntry and SemanticVersion (the package is not
// served): one full package of the release list ("SHA1 file-name size" lines, the version taken
// from the file name "<id>-<version>-full.nupkg").
using System;
using System.Text.RegularExpressions;

namespace Squirrel
{
    public class SemanticVersion
    {
        public SemanticVersion(Version version)
        {
            Version = version;
        }

        public Version Version { get; }

        public override string ToString() => Version.ToString();
    }

    public interface IReleaseEntry
    {
        string Filename { get; }

        SemanticVersion Version { get; }
    }

    public class ReleaseEntry : IReleaseEntry
    {
        private static readonly Regex FileNameVersion = new Regex(@"-(\d+(?:\.\d+){1,3})(-full)?\.nupkg$", RegexOptions.IgnoreCase);

        public ReleaseEntry(string filename, Version version)
        {
            Filename = filename;
            Version = new SemanticVersion(version);
        }

        public string Filename { get; }

        public SemanticVersion Version { get; }

        /// <summary>Reads one line of the release list; null for a delta package or a line that is no release.</summary>
        public static ReleaseEntry ParseLine(string line)
        {
            string[] parts = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2)
            {
                return null;
            }

            Match match = FileNameVersion.Match(parts[1]);
            return match.Success ? new ReleaseEntry(parts[1], System.Version.Parse(match.Groups[1].Value)) : null;
        }
    }
}
