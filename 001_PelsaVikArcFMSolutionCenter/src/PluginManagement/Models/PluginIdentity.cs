using System.Diagnostics;
using NuGet.Versioning;

namespace PelsaVik.ArcFMSolutionCenter.PluginManagement.Models
{
    [DebuggerDisplay("{Id}--{Version}")]
    public class PluginIdentity
    {
        public PluginIdentity(PluginMetadata metadata)
        {
            Metadata = metadata;
            Id = metadata.Id;
            Version = metadata.Version;
            // Throws when the version is not a valid NuGet version string.
            NugetVersion = NuGetVersion.Parse(metadata.Version);
            IconUrl = metadata.IconUrl;
            Description = metadata.Description;
            ReleaseNotes = metadata.ReleaseNotes;
        }

        public PluginMetadata Metadata { get; }

        public string Id { get; }
        public string Version { get; }
        public NuGetVersion NugetVersion { get; }

        /// <summary>
        /// The storage attachment name used for download.
        /// </summary>
        public string PluginKey => Metadata.Path;

        public string IconUrl { get; set; }

        public string Description { get; }
        public string ReleaseNotes { get; }

        public bool IsStableVersion => !NugetVersion.IsPrerelease;

        public string PluginPath(string pluginCacheDirectory) => PluginPath(pluginCacheDirectory, Id, Version);

        /// <summary>
        /// Only checks that the id directory exists, so an empty directory still counts as
        /// installed.
        /// </summary>
        public bool IsAnyVersionInstalled(string pluginCacheDirectory) => Directory.Exists(Path.Combine(pluginCacheDirectory, Id));

        public string InstallLocation(string pluginInstallDirectory) => Path.Combine(pluginInstallDirectory, Id);

        /// <summary>
        /// The layout is cache/id/version/id plus the plugin extension, e.g. cache/Foo/1.2.0/Foo
        /// with that extension appended.
        /// </summary>
        public static string PluginPath(string pluginCacheDirectory, string id, string version) => PluginDocumentPath(pluginCacheDirectory, id, version) + IPluginManager.PluginExtension;

        private static string PluginDocumentPath(string pluginCacheDirectory, string id, string version) => Path.Combine(pluginCacheDirectory, id, version, id);
    }
}
