using System.Reflection;
using NuGet.Versioning;
using PelsaVik.ArcFMSolutionCenter.Contracts;

namespace PelsaVik.ArcFMSolutionCenter.PluginManagement.Models
{
    public static class PluginMetaDataExtensions
    {
        /// <summary>
        /// Compatibility is judged only on the major version of the contracts assembly. The setter
        /// allows overriding it.
        /// </summary>
        public static int SCMajorVersion { get; set; } = Assembly.GetAssembly(typeof(ISolutionCenterPaneViewModel)).GetName().Version.Major;
        
        /// <summary>
        /// Returns the version the plugin is compatible to
        /// </summary>
        public static NuGetVersion GetSolutionCenterContractsVersion(this PluginMetadata pluginMetaData)
        {
            if (NuGetVersion.TryParse(pluginMetaData?.Contracts, out var parsed))
            {
                return parsed;
            }

            // Each '*' is replaced with today's local date as yyMMdd, so "71.0.100.*" becomes
            // "71.0.100." plus six digits. The result depends on the clock, but only the major
            // version is used for selection.
            if (pluginMetaData?.Contracts?.Contains("*") == true)
                // if its not parseable yet.  Its because we required the latest build. (71.0.100.*)
            {
                if (NuGetVersion.TryParse(pluginMetaData?.Contracts.Replace("*", DateTime.Now.ToString("yyMMdd")),
                    out var parsed2))
                    return parsed2;
            }

            return null;
        }


        /// <summary>
        /// Returns the latest version of the plugin whose contracts major version matches the current one.
        /// Versions that cannot be parsed are ignored.
        /// </summary>
        public static PluginMetadata GetLatestCompatibleVersion(this IEnumerable<PluginMetadata> plugins,
            bool allowPreRelease)
        {
            // Plugins whose version does not parse are dropped. Prereleases are dropped unless
            // allowed.
            var withNugetVersions = plugins
                .Select(x =>
                {
                    NuGetVersion.TryParse(x.Version, out var result);
                    return (version: result, contractVersion: x.GetSolutionCenterContractsVersion());
                })
                .Where(x => x.version != null && (allowPreRelease || !x.version.IsPrerelease)).ToList();


            // Plugins without a parsable contracts version never match. Max compares tuples by
            // plugin version first.
            var selectedVersion =
                !withNugetVersions.Any(x => x.contractVersion?.Major == SCMajorVersion)
                    ? null
                    : withNugetVersions.Where(x => x.contractVersion?.Major == SCMajorVersion).Max().version;

            if (selectedVersion != null)
            {
                // The match is on the parsed version, so "1.0" and "1.0.0" are both equal to 1.0.0
                // and the first listed is returned.
                return plugins.First(p =>
                    NuGetVersion.TryParse(p.Version, out var result) &&
                    result == selectedVersion);
            }
            return null;
        }
        
    }
}
