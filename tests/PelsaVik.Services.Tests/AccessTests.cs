/*
 * Drives the access services client against the stub server. Most tests create an item through
 * Client(), which authenticates as the service client for Audience, then list, read, update and
 * delete it, expecting DeleteAsync to return true. Others rely on data the stub already holds,
 * such as the users user1 to user3, seeded roles, connections, group mappings, device credentials,
 * log entries and monthly reports. Paging, id batching, filters and continuation tokens are tested
 * by making more items or ids than one request or page takes and then comparing the full result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using PelsaVik.Services.Access.Authentication;
using PelsaVik.Services.Access.Contracts;
using PelsaVik.Services.Access.Contracts.Parameters;
using PelsaVik.Services.Access.Contracts.Resources;
using PelsaVik.Services.Access.SDK;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.Tests;
using Xunit;

namespace PelsaVik.Services.Tests
{
    public class AccessTests : StubServerTests
    {
        /// <summary>
        /// This audience is used both to get the service client's token and as the grant audience
        /// filtered on in Client_grants_are_filtered_by_client_and_audience.
        /// </summary>
        private const string Audience = "https://access.api.example/api/v1/";

        public AccessTests(StubServer stub) : base(stub)
        {
        }

        private AccessServicesClient Client()
        {
            var client = new AccessServicesClient(new Config { BaseUrl = Stub.BaseUrl + "/access/" });
            client.UseAuthenticator(Stub.ServiceClient(Audience));
            return client;
        }

        [Fact]
        public async Task Users_are_paged_created_found_updated_and_deleted()
        {
            var access = Client();
            var created = new List<UserResource>();
            // Seven users on a connection of their own, "paging", so that a listing by that
            // connection sees only these.
            for (var i = 0; i < 7; i++)
            {
                created.Add(await access.Users.CreateAsync(new CreateUserParameters
                {
                    Email = $"paged{i}@acme.example", Password = "Passw0rd!", Connection = "paging",
                    AppMetadata = new UserAppMetadata { TenantId = "acme", Roles = new[] { "Viewer" } }
                }));
            }

            // The stub serves at most five a page, so these come from two pages.
            var all = await access.Users.GetAllByConnectionAsync("paging");
            // Ids are compared after sorting, because the order across pages is not what the test
            // checks.
            Assert.Equal(created.Select(u => u.Id).OrderBy(id => id), all.Values.Select(u => u.Id).OrderBy(id => id));

            var found = await access.Users.GetAsync(created[0].Id);
            // TenantId on the user resource is read from the AppMetadata given at creation.
            Assert.Equal(("paged0@acme.example", "acme"), (found.Email, found.TenantId));
            // Only Roles is set in the new AppMetadata, and the read below expects the user's
            // roles to be replaced wholly by Admin.
            await access.Users.UpdateAsync(found, new UpdateUserParameters { AppMetadata = new UserAppMetadata { Roles = new[] { "Admin" } } });
            Assert.Equal(new[] { "Admin" }, (await access.Users.GetAsync(found.Id)).Roles);

            foreach (var user in created)
            {
                Assert.True(await access.Users.DeleteAsync(user));
            }
            // After every created user is deleted, the connection lists nothing.
            Assert.Empty((await access.Users.GetAllByConnectionAsync("paging")).Values);
        }

        /// <summary>
        /// The test fails if fetching the batches takes longer than 20 seconds.
        /// </summary>
        [Fact(Timeout = 20000)]
        public async Task Users_are_fetched_by_their_ids_in_batches_and_an_id_too_long_to_share_one_alone()
        {
            // 44 ids in all: three known users, one 506-character id, forty unknown ids, and user2
            // at the end. The ids cannot all go in one request, and the long one is expected to be
            // sent on its own.
            var ids = new[] { "auth0|user1", "waad|user3", "auth0|" + new string('x', 500) }
                .Concat(Enumerable.Range(0, 40).Select(i => $"auth0|no-such-user-{i:D2}-of-many"))
                .Concat(new[] { "auth0|user2" });

            var users = await Client().Users.GetAsync(ids);

            // Only the three known users come back; unknown ids drop out without an error. Emails
            // are sorted because batching does not keep the input order.
            Assert.Equal(new[] { "ada@acme.example", "bo@acme.example", "cy@pelsavik.example" }, users.Select(u => u.Email).OrderBy(e => e));
        }

        [Fact]
        public async Task A_clients_id_is_looked_up_as_an_api_key_and_shaped_as_a_user()
        {
            var access = Client();

            // One call takes either kind of id: the client id ending in @clients is looked up as
            // an API key and returned as a user with the key's name, tenant and roles, while an
            // ordinary user id returns the user.
            var key = await access.UserOrApiKeyAsync("service-client@clients");
            var user = await access.UserOrApiKeyAsync("auth0|user1");

            Assert.Equal(("service-client@clients", "Service client", "pelsavik"), (key.Id, key.Name, key.TenantId));
            Assert.Equal(new[] { "Admin" }, key.Roles);
            Assert.Equal("Ada Field", user.Name);
        }

        [Fact]
        public async Task Roles_are_listed_and_my_scopes_follow_the_callers_roles_and_tenant()
        {
            var access = Client();
            Assert.Contains((await access.Roles.GetAllAsync()).Values, r => r.Name == "Viewer");
            // ScopeMap is keyed by tenant id; the Admin role's entry for acme includes
            // Access:GetUser.
            Assert.Contains("Access:GetUser", (await access.Roles.GetAsync("Admin")).ScopeMap["acme"]);

            // The service client's key holds Admin, which maps nothing for its tenant: the "*" scopes and _Everyone's.
            var service = (await access.Roles.GetMyScopesAsync()).Scopes;
            Assert.Contains("Access:CreateUser", service);
            Assert.Contains("Access:GetSelf", service);

            // This second client signs in with the user's password through the stub's auth path,
            // so its scopes come from that user's roles and tenant rather than from the service
            // client's.
            var ada = new AccessServicesClient(new Config { BaseUrl = Stub.BaseUrl + "/access/" });
            ada.UseUsernamePassword("ada@acme.example", "Passw0rd!", "solution-center-app", Stub.BaseUrl + "/auth/");
            // The scopes are sorted ordinally before comparing, so only the set of five counts,
            // not the order it is returned in.
            Assert.Equal(new[] { "Access:GetAllRoles", "Access:GetAllUsers", "Access:GetSelf", "Access:GetUser", "Application:SolutionCenter" },
                (await ada.Roles.GetMyScopesAsync()).Scopes.OrderBy(s => s, StringComparer.Ordinal));
        }

        [Fact]
        public async Task Api_keys_are_created_listed_updated_and_deleted()
        {
            var access = Client();

            // A key created with a 30-day time to live takes the caller's tenant, and its secret
            // is returned on creation.
            var key = await access.ApiKeys.CreateAsync(new CreateApiKeyParameters { Name = "Nightly import", Roles = new[] { "Viewer" }, TimeToLive = TimeSpan.FromDays(30) });
            Assert.Equal("pelsavik", key.TenantId);
            Assert.NotEmpty(key.ClientSecret);
            Assert.Contains((await access.ApiKeys.GetAllAsync()).Values, k => k.ClientId == key.ClientId);

            await access.ApiKeys.UpdateAsync(key, new UpdateApiKeyParameters { Name = "Nightly export", Roles = new[] { "Admin" } });
            var read = await access.ApiKeys.GetAsync(key.ClientId);
            // The update replaces the name and the whole role list, leaving Admin as the single
            // role.
            Assert.Equal(("Nightly export", "Admin"), (read.Name, read.Roles.Single()));
            Assert.True(await access.ApiKeys.DeleteAsync(read));
        }

        [Fact]
        public async Task Clients_are_paged_by_application_type()
        {
            var access = Client();
            var created = new List<ClientResource>();
            for (var i = 0; i < 6; i++)
            {
                // Six SPA clients; the listing by type must return exactly these six, compared as
                // sorted ids.
                created.Add(await access.Clients.CreateAsync(new CreateClientParameters { Name = $"Viewer {i}", AppType = ApplicationTypes.SPA }));
            }

            var spas = await access.Clients.GetAllByApplicationTypeAsync(ApplicationTypes.SPA);
            Assert.Equal(created.Select(c => c.ClientId).OrderBy(id => id), spas.Values.Select(c => c.ClientId).OrderBy(id => id));

            await access.Clients.UpdateAsync(created[0], new UpdateClientParameters { Sso = true });
            // Sso is set to true and then to false in the next update, and the read expects false,
            // so a false in the parameters has to take effect instead of being treated as unset.
            await access.Clients.UpdateAsync(created[0], new UpdateClientParameters { Name = "Map viewer", Sso = false });
            var updated = await access.Clients.GetAsync(created[0].ClientId);
            Assert.Equal("Map viewer", updated.Name);
            Assert.False(updated.Sso);
            foreach (var client in created)
            {
                Assert.True(await access.Clients.DeleteAsync(client));
            }
        }

        [Fact]
        public async Task Client_grants_are_filtered_by_client_and_audience()
        {
            var access = Client();
            var grant = await access.ClientGrants.CreateAsync(new CreateClientGrantParameters { ClientId = "solution-center-app", Audience = Audience, Scope = new[] { "Access:GetUser" } });

            // Filtering on both client and audience returns exactly this grant.
            Assert.Equal(new[] { grant.Id }, (await access.ClientGrants.GetAllAsync("solution-center-app", Audience)).Values.Select(g => g.Id));
            Assert.Empty((await access.ClientGrants.GetAllAsync("solution-center-app")).Values);

            await access.ClientGrants.UpdateAsync(grant, new UpdateClientGrantParameters { Scope = new[] { "Access:GetUser", "Access:GetSelf" } });
            var read = await access.ClientGrants.GetAsync(grant.Id);
            // The update replaces the scope list, so two scopes are read back.
            Assert.Equal(("solution-center-app", 2), (read.ClientId, read.Scope.Count()));
            Assert.True(await access.ClientGrants.DeleteAsync(read));
        }

        [Fact]
        public async Task Connections_are_created_updated_and_deleted()
        {
            var access = Client();
            var connection = await access.Connections.CreateAsync(new CreateConnectionParameters { Name = "partner-idp", DisplayName = "Partner" });
            Assert.Equal("Partner", connection.DisplayName);
            // pelsavik-ad is a connection the stub already holds, listed next to the one just
            // created.
            Assert.Contains((await access.Connections.GetAllAsync()).Values, c => c.Name == "pelsavik-ad");

            await access.Connections.UpdateAsync(connection, new UpdateConnectionParameters { DisplayName = "Partner sign-in" });
            Assert.Equal("Partner sign-in", (await access.Connections.GetAsync(connection.Id)).DisplayName);
            Assert.True(await access.Connections.DeleteAsync(connection));
        }

        [Fact]
        public async Task Hooks_are_created_updated_and_deleted()
        {
            var access = Client();
            var hook = await access.Hooks.CreateAsync(new CreateHookParameters { Name = "welcome", TriggerId = "post-user-registration", Enabled = true, Script = "module.exports = cb => cb();" });
            Assert.Contains((await access.Hooks.GetAllAsync()).Values, h => h.Id == hook.Id);

            // The update resends Name and Script along with Enabled = false.
            await access.Hooks.UpdateAsync(hook, new UpdateHookParameters { Name = "welcome", Enabled = false, Script = hook.Script });
            Assert.False((await access.Hooks.GetAsync(hook.Id)).Enabled);
            Assert.True(await access.Hooks.DeleteAsync(hook));
        }

        [Fact]
        public async Task Rules_are_created_updated_and_deleted()
        {
            var access = Client();
            var rule = await access.Rules.CreateAsync(new CreateRuleParameters { Name = "add-tenant", Enabled = true, Order = 1, Script = "function (u, c, cb) { cb(null, u, c); }" });
            Assert.Contains((await access.Rules.GetAllAsync()).Values, r => r.Id == rule.Id);

            await access.Rules.UpdateAsync(rule, new UpdateRuleParameters { Name = "add-tenant", Order = 2 });
            // Only the name and the new order are sent, and the order reads back as 2.
            Assert.Equal(2, (await access.Rules.GetAsync(rule.Id)).Order);
            Assert.True(await access.Rules.DeleteAsync(rule));
        }

        [Fact]
        public async Task Actions_are_updated_from_their_own_fields()
        {
            var access = Client();
            var action = await access.Actions.CreateAsync(new CreateActionParameters
            {
                Name = "stamp-tenant", Code = "exports.onExecutePostLogin = async () => {};", Runtime = "node18",
                SupportedTriggers = new List<ActionSupportedTrigger> { new ActionSupportedTrigger { Id = "post-login", Version = "v3" } }
            }, null);
            Assert.Contains((await access.Actions.GetAllAsync(null)).Values, a => a.Id == action.Id);

            // ForUpdate copies the action's current fields into update parameters, so only Code
            // changes. The read checks that Runtime and the supported trigger are sent back
            // unchanged.
            var update = action.ForUpdate();
            update.Code = "exports.onExecutePostLogin = async (e, api) => {};";
            await access.Actions.UpdateAsync(action, update);
            var read = await access.Actions.GetAsync(action.Id, null);
            Assert.Equal((update.Code, "node18", "post-login"), (read.Code, read.Runtime, read.SupportedTriggers.Single().Id));
            Assert.True(await access.Actions.DeleteAsync(read));
        }

        [Fact]
        public async Task Invitations_are_created_updated_and_deleted()
        {
            var access = Client();
            var invitation = await access.Invitations.CreateAsync(new CreateInvitationParameters
            {
                Email = " new.user@acme.example ", Groups = new[] { "Viewers" }, TenantId = "acme", ServiceName = "SolutionCenter", RedirectUri = new Uri("https://acme.example/welcome")
            });
            // The email given with leading and trailing spaces comes back trimmed.
            Assert.Equal("new.user@acme.example", invitation.Email);
            Assert.Contains((await access.Invitations.GetAllAsync()).Values, i => i.Id == invitation.Id);

            // Updating an invitation takes CreateInvitationParameters again, and the groups are
            // replaced by Admins.
            await access.Invitations.UpdateAsync(invitation, new CreateInvitationParameters { Email = invitation.Email, Groups = new[] { "Admins" }, TenantId = "acme" });
            Assert.Equal(new[] { "Admins" }, (await access.Invitations.GetAsync(invitation.Id)).Groups);
            Assert.True(await access.Invitations.DeleteAsync(invitation));
        }

        [Fact]
        public async Task Reading_an_invitation_honours_its_cancellation_token()
        {
            // The token is already cancelled when it is set through the per-call config delegate.
            // ThrowsAnyAsync also accepts subclasses such as TaskCanceledException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() =>
                Client().Invitations.GetAsync("any", cfg => cfg.CancellationToken = new CancellationToken(true)));
        }

        [Fact]
        public async Task Resource_servers_are_created_updated_and_deleted()
        {
            var access = Client();
            var server = await access.ResourceServers.CreateAsync(new CreateResourceServerParameters
            {
                Name = "Kv", Identifier = "https://kv.api.example/api/v1/", SigningAlg = "RS256",
                Scopes = new[] { new ScopeValue { Value = "KvStorage:Read", Description = "Read values" } }
            });
            Assert.Equal(("RS256", "KvStorage:Read"), (server.SigningAlg, server.Scopes.Single().Value));
            Assert.Contains((await access.ResourceServers.GetAllAsync()).Values, s => s.Id == server.Id);

            // Only TokenLifetime is sent, and the read back shows 600.
            await access.ResourceServers.UpdateAsync(server, new UpdateResourceServerParameters { TokenLifetime = 600 });
            Assert.Equal(600, (await access.ResourceServers.GetAsync(server.Id)).TokenLifetime);
            Assert.True(await access.ResourceServers.DeleteAsync(server));
        }

        [Fact]
        public async Task Group_mappings_and_the_mapped_tenant_ids_are_kept()
        {
            var access = Client();
            // acme-admins is a mapping the stub already holds.
            Assert.Contains((await access.GroupMapping.GetAllAsync(null)).Values, m => m.Name == "acme-admins");

            // The collection initializers add to the lists the parameters already hold.
            var mapping = await access.GroupMapping.CreateAsync(new CreateGroupMappingParameters { Name = "pelsavik-viewers", TenantIds = { "pelsavik" }, Roles = { "Viewer" } }, null);
            var update = mapping.ForUpdate();
            // The tenant ids are replaced by a new list, and the read expects the order given here
            // to be kept.
            update.TenantIds = new List<string> { "pelsavik", "acme" };
            await access.GroupMapping.UpdateAsync(mapping, update);
            var read = await access.GroupMapping.GetAsync("pelsavik-viewers", null);
            // Roles was not touched by the update, so Viewer from creation is still there.
            Assert.Equal(new[] { "pelsavik", "acme" }, read.TenantIds);
            Assert.Equal("Viewer", read.Roles.Single());
            Assert.True(await access.GroupMapping.DeleteAsync(read));

            // Given acme, north and ACME, the stored list is acme and north: the entry that
            // differs only in case is dropped and the first spelling and order are kept.
            // GetTenantIds then returns that stored list.
            Assert.Equal(new[] { "acme", "north" }, (await access.GroupMapping.SetTenantIds(new[] { "acme", "north", "ACME" })).TenantIds);
            Assert.Equal(new[] { "acme", "north" }, (await access.GroupMapping.GetTenantIds()).TenantIds);
        }

        [Fact]
        public async Task Device_credentials_are_listed_by_user_and_deleted()
        {
            var access = Client();

            var ada = await access.DeviceCredentials.GetAllAsync("auth0|user1");
            // Device credentials are listed per user id; user1 has exactly dcr_1.
            Assert.Equal(new[] { "dcr_1" }, ada.Values.Select(d => d.Id));

            // user2 is expected to have exactly one credential, which is deleted next.
            var bo = (await access.DeviceCredentials.GetAllAsync("auth0|user2")).Values.Single();
            Assert.True(await access.DeviceCredentials.DeleteAsync(bo));
            Assert.Empty((await access.DeviceCredentials.GetAllAsync("auth0|user2")).Values);
        }

        [Fact]
        public async Task Log_entries_without_a_description_get_the_known_one()
        {
            var access = Client();

            var all = (await access.Auth0Logs.GetAllAsync(null)).Values.ToList();
            // The query is set through the per-call config, and of the listed entries only the one
            // of type fp matches it.
            var failures = await access.Auth0Logs.GetAllAsync(cfg => cfg.Query = "type:fp or type:f");

            // The descriptions are expected in listing order, and the last is null, so no
            // description is filled in where none is known.
            Assert.Equal(new[] { "Successful login event.", "Failed Login (Incorrect Password)", "Updated a client", null }, all.Select(e => e.Description));
            Assert.Equal("fp", failures.Values.Single().Type);
        }

        [Fact]
        public async Task Monthly_reports_continue_page_by_page()
        {
            var access = Client();
            // The start is the first of a month at UTC and the end two months later, so the range
            // covers two monthly reports.
            var start = new DateTimeOffset(2026, 10, 1, 0, 0, 0, TimeSpan.Zero);
            var end = start.AddMonths(2);

            // With pageSize 1 each month is its own page, and the token from the first page
            // fetches the second.
            var october = await access.Reporting.GetUserMonthlySummary(start, end, pageSize: 1);
            var november = await access.Reporting.GetUserMonthlySummary(start, end, pageSize: 1, continuationToken: october.ContinuationToken);
            // The first month counts two users, one of them a Viewer; the next counts one, and no
            // token follows it.
            Assert.Equal((10, 2, 1), (october.Values.Single().ReportDate.Month, october.Values.Single().TotalUsers, october.Values.Single().UserRoles.Single(r => r.Role == "Viewer").Count));
            Assert.Equal((11, 1), (november.Values.Single().ReportDate.Month, november.Values.Single().TotalUsers));
            Assert.Null(november.ContinuationToken);

            // The Admin detail report splits its two users over two pages of one, returned in the
            // order user1 and then user3.
            var first = await access.Reporting.GetUserMonthlyDetail("Admin", start, end, pageSize: 1);
            var second = await access.Reporting.GetUserMonthlyDetail("Admin", start, end, pageSize: 1, continuationToken: first.ContinuationToken);
            Assert.Equal(new[] { "auth0|user1", "waad|user3" }, first.Values.Concat(second.Values).Select(u => u.Id));
            Assert.Null(second.ContinuationToken);
        }

        [Fact]
        public async Task A_deleted_item_counts_as_deleted_again_and_its_stale_link_fails_to_update()
        {
            var access = Client();
            // ScopeMap is keyed by tenant, and "*" is the key the Roles test above speaks of as
            // the scopes for every tenant.
            var role = await access.Roles.CreateAsync(new CreateRoleParameters { Name = "Auditor", ScopeMap = new Dictionary<string, IEnumerable<string>> { ["*"] = new[] { "Access:GetAuth0Logs" } } });

            Assert.True(await access.Roles.DeleteAsync(role));
            // A second delete of the same role still returns true, so deleting something already
            // gone counts as success.
            Assert.True(await access.Roles.DeleteAsync(role));
            // The role resource keeps the link it got on creation, and updating through that stale
            // link now gives a 404.
            var stale = await Assert.ThrowsAsync<DetailedHttpRequestException>(() => access.Roles.UpdateAsync(role, new UpdateRoleParameters { Category = "Audit" }));
            Assert.Equal(HttpStatusCode.NotFound, stale.StatusCode);
        }
    }
}
