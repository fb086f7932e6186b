/*
 * Runs the key-value storage client through its three key spaces, then an attachment round trip
 * and a feature flag. Kv calls pass the tenant id with each request, while My and Global calls
 * pass none. The attachment goes up from a temporary file and comes back into a memory stream. The
 * Global key is written under FeatureFlags/Examples/NewMap before a flag named Examples/NewMap is
 * built on the same client and read.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PelsaVik.FeatureFlags;
using PelsaVik.KvStorage.SDK;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Tenancy.Contracts;
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.Examples
{
    public static partial class Program
    {
        /// <summary>
        /// Key-value storage: a key in each space (tenant, my, global), a folder listed, an attachment sent
        /// through blob storage (azurite must run: .ci/azurite.sh) and read back, and a feature flag read.
        /// </summary>
        private static async Task RunKvStorageAsync(TenantInfoResource tenant)
        {
            using var kv = new KvStorageClient(new Config { BaseUrl = tenant.ServiceResource(KvStorageClient.ServiceName).Url.ToString() });
            // The token is requested for the key-value service's audience, not the tenancy one,
            // from the same sign-in domain.
            kv.UseClientCredentials("service-client", "service-secret", tenant.GetAudience(KvStorageClient.ServiceName), tenant.Auth0Domain);

            await kv.Kv.PutKeyAsync("Examples/colour", "red", cfg => cfg.TenantId(tenant.TenantId));
            await kv.My.PutKeyAsync("Examples/theme", "dark");
            await kv.Global.PutKeyAsync("FeatureFlags/Examples/NewMap", true);
            // Lists the Examples folder in the tenant space; the theme key went to the separate My
            // space, so it is not expected in this list.
            var listed = await kv.Kv.ListKeysAsync("Examples", cfg => cfg.TenantId(tenant.TenantId));
            Console.WriteLine("Keys in Examples: " + string.Join(", ", listed.Values.Select(v => $"{v.Key}={v.Value}")));
            Console.WriteLine($"My theme: {(await kv.My.GetKeyAsync("Examples/theme")).Value}");

            var file = Path.GetTempFileName();
            File.WriteAllText(file, "Attachment written at " + DateTimeOffset.Now);
            await kv.Kv.PutAttachmentAsync("Examples/colour", AttachmentResource.FromFilePath(file), cfg => cfg.TenantId(tenant.TenantId));
            // The download writes into the stream that the factory returns; ToArray copies the
            // whole buffer regardless of position, so no rewind is needed.
            var copy = new MemoryStream();
            await kv.Kv.DownloadAttachmentAsync("Examples/colour", () => copy, false, cfg => cfg.TenantId(tenant.TenantId));
            Console.WriteLine("Attachment read back: " + Encoding.UTF8.GetString(copy.ToArray()));
            File.Delete(file);

            // The fallback delegate returns false, and FeatureEnabled is read only after
            // Initialization has completed.
            var flag = new KvStorageFeatureFlag("Examples/NewMap", e => Task.FromResult(false), kv, tenant.TenantId);
            await flag.Initialization;
            Console.WriteLine($"Feature flag Examples/NewMap: {flag.FeatureEnabled}");
        }
    }
}
