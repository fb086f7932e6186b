using System.Collections.Generic;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Models;
using System;
using System.Linq;

namespace PelsaVik.ArcFMSolutionCenter.PluginManagement.Extentions
{
    public static class PluginManagerExtensions
    {
        public static bool IsFromPlugin(this Type type, IPluginManager pluginManager, string pluginId)
        {
            return pluginManager.IsFromPlugin(pluginId, type);
        }
        public static PluginMetadata GetApplicableVersion(this IEnumerable<PluginMetadata> plugIns, bool isProduction,IEnumerable<EarlyAccessResource> earlyAccessResources)
        {
            // plugIns must be non-empty, since First() throws otherwise. Prereleases are allowed
            // outside production, or when an enabled early-access entry names this feed Id.
            var useEarlyAccess = !isProduction || earlyAccessResources.Any(x => x.PackageId == plugIns.First().Id && x.Enabled);
            var latestVersion = plugIns.GetLatestCompatibleVersion(useEarlyAccess);
  
            return latestVersion;
        }
    }
}
