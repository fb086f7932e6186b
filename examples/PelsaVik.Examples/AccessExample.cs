/*
 * Connects to the access service at the URL the tenant lists for it, signs in with client
 * credentials for that service's audience, then prints role names, creates a user holding one role
 * in the tenant's app metadata, reads it back by id and prints the scopes the signed-in client
 * holds.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PelsaVik.Services.Access.Contracts.Parameters;
using PelsaVik.Services.Access.SDK;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Tenancy.Contracts;
using PelsaVik.Services.Tenancy.Contracts.Resources;

namespace PelsaVik.Examples
{
    public static partial class Program
    {
        /// <summary>
        /// Access: the roles, a new user created and found again by its id with its roles, and the scopes the
        /// signed-in client holds.
        /// </summary>
        private static async Task RunAccessAsync(TenantInfoResource tenant)
        {
            // The base URL and audience are both looked up by the service's name in the tenant's
            // data.
            var access = new AccessServicesClient(new Config { BaseUrl = tenant.ServiceResource(AccessServicesClient.ServiceName).Url.ToString() });
            access.UseClientCredentials("service-client", "service-secret", tenant.GetAudience(AccessServicesClient.ServiceName), tenant.Auth0Domain);

            var roles = await access.Roles.GetAllAsync();
            Console.WriteLine("Roles: " + string.Join(", ", roles.Values.Select(r => r.Name)));

            // The email is built from the tenant id, so a second run for the same tenant tries to
            // create the same address again.
            var created = await access.Users.CreateAsync(new CreateUserParameters
            {
                Email = $"new.user@{tenant.TenantId}.example",
                Password = "Passw0rd!",
                AppMetadata = new UserAppMetadata { TenantId = tenant.TenantId, Roles = new[] { "Viewer" } }
            });
            // Reads the user by the id the create call returned, showing what was stored, roles
            // included.
            var found = await access.Users.GetAsync(created.Id);
            Console.WriteLine($"User {found.Email} ({found.Id}) has roles: {string.Join(", ", found.Roles)}");

            var scopes = await access.Roles.GetMyScopesAsync();
            Console.WriteLine("My scopes: " + string.Join(", ", scopes.Scopes));
        }
    }
}
