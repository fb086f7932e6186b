/*
 * Entry point: reads the tenant's public record from the tenancy service with no credentials, then
 * switches the same client to client credentials to list all tenants and rename the chosen one. It
 * takes the credentials' audience and sign-in domain from that public record, which is why the
 * anonymous call comes first. The later runs then go in a fixed order, each given either the
 * public record or the server address.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Tenancy.Contracts;
using PelsaVik.Services.Tenancy.SDK;
using PelsaVik.Services.Tenancy.SDK.Authentication;

namespace PelsaVik.Examples
{
    /// <summary>
    /// Usage: PelsaVik.Examples [stub server URL] [tenant id]. The client id and secret are the stub server's seeded ones.
    /// </summary>
    public static partial class Program
    {
        public static async Task Main(string[] args)
        {
            var server = args.Length > 0 ? args[0].TrimEnd('/') : "http://127.0.0.1:5080";
            var tenantId = args.Length > 1 ? args[1] : "acme";

            var tenancy = new TenancyServiceClient(new Config { BaseUrl = server + "/tenancy/" });
            tenancy.UseAnonymous();
            var tenant = await tenancy.Tenants.GetPublicAsync(tenantId);
            Console.WriteLine($"{tenant.TenantId}: {tenant.TenantAlias}, sign-in at {tenant.Auth0Domain}");
            foreach (var service in tenant.Services)
            {
                Console.WriteLine($"  {service.Name,-10} {service.Url}");
            }

            tenancy.UseClientCredentials("service-client", "service-secret", tenant.GetAudience(TenancyServiceClient.ServiceName), tenant.Auth0Domain);
            var all = await tenancy.Tenants.GetAllAsync();
            Console.WriteLine("Tenants: " + string.Join(", ", all.Values.Select(t => t.TenantId)));

            var full = await tenancy.Tenants.GetAsync(tenantId);
            // The rename is made on the ForUpdate copy, and the fetched record is passed to
            // UpdateAsync together with the change.
            var update = full.ForUpdate();
            // The suffix is appended to the current alias, so if the service keeps it, repeated
            // runs stack it: Acme, then Acme (renamed), then Acme (renamed) (renamed).
            update.TenantAlias = full.TenantAlias + " (renamed)";
            var updated = await tenancy.Tenants.UpdateAsync(full, update);
            Console.WriteLine($"Updated: {updated.TenantAlias}, ETag {updated.Etag}");
            await RunRedliningAsync(tenant);
            await RunAccessAsync(tenant);
            await RunSignInAsync(server, tenantId);
            await RunKvStorageAsync(tenant);
            await RunArcGisAsync(server);
        }
    }
}
