using Squirrel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVik.Desktop.Update
{
    /// <summary>
    /// Configures an update info with respect to a configured version, if configured, or returns the input
    /// update info otherwise.
    ///
    /// Configures the passed in UpdateInfo based on the requested version number. This filters ReleasesToApply and is
    /// needed to ensure the client ends up running the expected version according to the operator. Since there is
    /// code on the client side that does a "JumpToLatestPatch" if they get a new MajorVersion, this is a bit difficult.
    /// 
    /// If the taget version is NULL, then no update is requested.
    ///
    /// If the target version profided is x.y, then we want to make sure the resulting release and version is the
    /// minor version x.y.max(z).
    ///
    /// If the target version is provided a x.y.z, then the software should be upgraded to x.y.max(z) only.
    ///
    /// We can jump backward as well.
    ///
    /// In addition to filtering of the release entries, this is also smart about creating a dummy release, to trick Squirrel into
    /// thinking there was actually an update when we configured the requested version.
    /// </summary>
    public static class ConfiguredUpdateFactory
    {
        /// <summary>
        /// This is a data classic lie function for getting the configured update
        /// This could have been done somewhere and it may not need be. The file
        /// UpdateVerification is a much better way to ask the question.
        /// </summary>
        /// <param name="updateInfo"></param>
        /// <param name="configuredVersion"></param>
        /// <returns></returns>
        public static UpdateInfo ConfigureUpdateInfo(UpdateInfo updateInfo, Version configuredVersion)
        {
            var releases = updateInfo.ReleasesToApply.OrderBy(r => r.Version).ToList();
            var fulls = releases.Where(r => r.IsDelta == false);
            var configuredReleaseList = releases
                .Where(r => r.IsDelta)
                .Where(r => MatchesConfiguredVersionOrEarlier(r, configuredVersion))
                .ToList();
            var sumOfDeltaSizes = configuredReleaseList.Sum(r => r.Filesize);

            // Cases are checked in order. First, no full packages but qualifying deltas: the
            // deltas plus a dummy entry. Next, a full package at or below the target: every
            // release at or below the target. Then, only deltas qualify: see below. Otherwise
            // null.
            var clientUpToDate = !fulls.Any();  // there are no full updates from the server
            var upgradeAvailable = fulls.Any(r => MatchesConfiguredVersionOrEarlier(r, configuredVersion));
            // Deltas count only if at least one qualifies and their sizes total more than zero.
            var deltasAvailable = configuredReleaseList.Any() && sumOfDeltaSizes > 0;

            List<ReleaseEntry> resultList;

            if (clientUpToDate && deltasAvailable)
            {
                configuredReleaseList.Add(DummyRelease());
                resultList = configuredReleaseList;
            }
            else if (upgradeAvailable)
            {
                resultList = releases
                    .Where(r => MatchesConfiguredVersionOrEarlier(r, configuredVersion))
                    .ToList();
            }
            else if (deltasAvailable)
            {
                // Example: qualifying deltas of 3 MB and 4 MB (7 MB in total) against a last full
                // entry of 50 MB. Because 7 MB is smaller, every release at or below the target
                // is taken.
                if (sumOfDeltaSizes < fulls.Last().Filesize)
                {
                    resultList = releases
                        .Where(r => MatchesConfiguredVersionOrEarlier(r, configuredVersion))
                        .ToList();
                }
                else
                {
                    configuredReleaseList.Add(DummyRelease());
                    resultList = configuredReleaseList;
                }
            }
            else
            {
                // Null means nothing to apply, and ShouldUpdateApp then returns false.
                return null;
            }

            // Keeps the installed version and package directory; only the release list changes.
            return UpdateInfo.Create(
                updateInfo.CurrentlyInstalledVersion,
                resultList,
                updateInfo.PackageDirectory);
        }

        /// <summary>
        /// A configured version with Build or Revision set, such as 2.3.1, is matched by patch. A
        /// two-part version such as 2.3, whose Build and Revision are -1, is matched by minor.
        /// </summary>
        private static bool MatchesConfiguredVersionOrEarlier(ReleaseEntry release, Version configuredVersion)
        {
            var configuredSemanticVersion = new SemanticVersion(configuredVersion);

            return configuredVersion.Build >= 0 || configuredVersion.Revision >= 0
                ? MatchesPatchVersionOrEarlier(release, configuredSemanticVersion)
                : MatchesMinorVersionOrEarlier(release, configuredSemanticVersion);
        }

        /// <summary>
        /// Example with configured 2.3.1: 2.3.1 with any revision matches, and so do 2.3.0 and
        /// 2.2.9. 2.3.2 and 2.4.0 do not match.
        /// </summary>
        private static bool MatchesPatchVersionOrEarlier(ReleaseEntry release, SemanticVersion configuredVersion)
        {
            // Return true if major.minor.patch match
            if (release.Version.Version.Major == configuredVersion.Version.Major
                && release.Version.Version.Minor == configuredVersion.Version.Minor
                && release.Version.Version.Build == configuredVersion.Version.Build)
            {
                return true;
            }

            // Return true if major.minor.patch is lower
            if (release.Version < configuredVersion)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Example with configured 2.3: any 2.3.x matches, including 2.3.9, and so does 2.2.5.
        /// 2.4.0 does not match.
        /// </summary>
        private static bool MatchesMinorVersionOrEarlier(ReleaseEntry release, SemanticVersion configuredVersion)
        {
            // Return true if major.minor match
            if (release.Version.Version.Major == configuredVersion.Version.Major
                && release.Version.Version.Minor == configuredVersion.Version.Minor)
            {
                return true;
            }

            // Return true if major.minor is lower
            if (release.Version < configuredVersion)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Every version part and the file size are int.MaxValue (2147483647), so the entry
        /// compares above any real release version.
        /// </summary>
        private static ReleaseEntry DummyRelease()
        {
            string maxDigit = int.MaxValue.ToString();
            var maxVersion = $"{maxDigit}.{maxDigit}.{maxDigit}.{maxDigit}";
            return ReleaseEntry.ParseReleaseEntry("0000000000000000000000000000000000000000 DummyReleaseEntry-" + maxVersion + " " + maxDigit);
        }
    }
}
