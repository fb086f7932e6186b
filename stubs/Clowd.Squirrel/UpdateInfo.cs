// Stand-in for Clowd.Squirrel's UpdateInfo: the installed version, the releases to apply (in the order
// given) and the folder the packages are downloaded to.
using System.Collections.Generic;
using System.Linq;

namespace Squirrel
{
    public class UpdateInfo
    {
        private UpdateInfo(SemanticVersion currentlyInstalledVersion, List<ReleaseEntry> releasesToApply, string packageDirectory)
        {
            CurrentlyInstalledVersion = currentlyInstalledVersion;
            ReleasesToApply = releasesToApply;
            PackageDirectory = packageDirectory;
        }

        public SemanticVersion CurrentlyInstalledVersion { get; }

        public List<ReleaseEntry> ReleasesToApply { get; }

        public string PackageDirectory { get; }

        public static UpdateInfo Create(SemanticVersion currentlyInstalledVersion, IEnumerable<ReleaseEntry> releasesToApply, string packageDirectory)
        {
            return new UpdateInfo(currentlyInstalledVersion, releasesToApply.ToList(), packageDirectory);
        }
    }
}
