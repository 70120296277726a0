// Stand-in for Squirrel's UpdateInfo (the package is not served): the running version and the
// newer releases of the release list, newest last.
using System.Collections.Generic;

namespace Squirrel
{
    public class UpdateInfo
    {
        public UpdateInfo(ReleaseEntry currentlyInstalledVersion, List<ReleaseEntry> releasesToApply)
        {
            CurrentlyInstalledVersion = currentlyInstalledVersion;
            ReleasesToApply = releasesToApply;
        }

        /// <summary>The running program's version; null when it cannot be told.</summary>
        public ReleaseEntry CurrentlyInstalledVersion { get; }

        public List<ReleaseEntry> ReleasesToApply { get; }
    }
}
