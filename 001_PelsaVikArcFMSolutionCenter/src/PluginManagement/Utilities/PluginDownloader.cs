using System.Diagnostics.CodeAnalysis;
using System.Reactive.Subjects;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Events;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Models;
using PelsaVik.KvStorage.Contracts.Resources;
using PelsaVik.KvStorage.SDK;
using PelsaVik.Services.Common.SDK.Extensions;

namespace PelsaVik.ArcFMSolutionCenter.PluginManagement.Utilities
{
    /// <summary>
    /// Downloads plugin packages into the local cache. Failures are reported on the notifications
    /// subject, never thrown.
    /// </summary>
    public class PluginDownloader
    {
        private readonly KvStorageClient _client;
        private readonly ReplaySubject<PluginNotificationMessage> _notifications;
        private readonly string _tenantId;
        private readonly bool _advancedDebugFeatures;
        private readonly string _pluginCacheDirectory;

        public PluginDownloader(KvStorageClient client, ReplaySubject<PluginNotificationMessage> notifications, string tenantId,bool advancedDebugFeatures,string pluginCacheDirectory)
        {
            _client = client;
            _notifications = notifications;
            _tenantId = tenantId;
            _advancedDebugFeatures = advancedDebugFeatures;
            _pluginCacheDirectory = pluginCacheDirectory;
        }

        public Task DownloadAndCache(PluginIdentity pluginIdentity, bool force)
        {
            return DownloadAndCache(new[] { pluginIdentity }, force);
        }

        public async Task DownloadAndCache(ICollection<PluginIdentity> needUpdates, bool force)
        {
            // Identities are processed concurrently.
            await needUpdates.ParallelForEach(async (pluginIdentity) =>
            {
                // An existing file for this version is never downloaded again. In advanced debug
                // mode without force, plugins with no cached version are skipped, so only plugins
                // already present get updates.
                if (File.Exists(pluginIdentity.PluginPath(_pluginCacheDirectory)) ||
                    (!force && _advancedDebugFeatures && !pluginIdentity.IsAnyVersionInstalled(_pluginCacheDirectory)))
                {
                    return;
                }

                await DownloadPluginPackage(pluginIdentity, _pluginCacheDirectory).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// The caller detects failure by the package file being absent, not by an exception.
        /// </summary>
        public async Task DownloadPluginPackage(PluginIdentity pluginIdentity, string cacheDirectory)
        {
            using (new LogDuration("DownloadPluginPackage " + pluginIdentity.Id))
            {
                FileStream fileStream = null;
                var attachmentName = pluginIdentity.PluginKey;
                var targetPackagePath = PluginIdentity.PluginPath(cacheDirectory,pluginIdentity.Id, pluginIdentity.Version);
                var targetPackageDir = Path.GetDirectoryName(targetPackagePath);

                if (!Directory.Exists(targetPackageDir))
                {
                    Directory.CreateDirectory(targetPackageDir);
                }

                try
                {
                    // FileMode.Create truncates any existing file at this path.
                    fileStream = new FileStream(targetPackagePath, FileMode.Create);
                    // The store must match the feed the metadata came from, global or tenant.
                    if (pluginIdentity.Metadata.IsGlobalPlugin)
                    {
                        await _client.Global.DownloadAttachmentAsync(attachmentName, () => fileStream).ConfigureAwait(false);
                    }
                    else
                    {
                        await _client.Kv.DownloadAttachmentAsync(attachmentName, () => fileStream,cfg=>cfg.TenantId(_tenantId)).ConfigureAwait(false);
                    }
                }
                catch (Exception e)
                {
                    // Suppress here, we handle failures elsewhere.
                    Log.Error(e);
                    // A leftover partial file would make DownloadAndCache skip this version next
                    // time, so removal is attempted. A failed delete is only logged.
                    fileStream?.Dispose();
                    fileStream = null;
                    if (File.Exists(targetPackagePath))
                    {
                        try
                        {
                            File.Delete(targetPackagePath);
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }
                    _notifications?.OnNext(new PluginNotificationMessage { Exception = e });
                }
                finally
                {
                    // The delegates passed above return this same stream, so it is disposed once,
                    // here or in the catch above.
                    fileStream?.Dispose();
                }
            }
        }
        
        [SuppressMessage("Performance", "CA1802:Use literals where appropriate")]
        private static readonly Common.Logging.ILog Log =
        Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    }
}
