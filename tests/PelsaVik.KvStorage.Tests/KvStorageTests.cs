/*
 * Exercises the key-value storage client against the test server: keys with encryption and ETags,
 * the My and Global scopes per caller, tenant-specific clients, attachments, schemas, ACLs and
 * folder trees. Each test works under a fresh folder from Folder, so data left by other tests does
 * not interfere. Client(Stub) alone acts as the service caller, while a second argument makes it
 * act for that user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using PelsaVik.KvStorage.Contracts;
using PelsaVik.KvStorage.Contracts.Resources;
using PelsaVik.KvStorage.SDK;
using PelsaVik.KvStorage.SDK.Operations;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.Tests;
using static PelsaVik.Tests.KvStorageClients;
using Xunit;

namespace PelsaVik.KvStorage.Tests
{
    public class KvStorageTests : StubServerTests
    {
        public KvStorageTests(StubServer stub) : base(stub)
        {
        }

        /// <summary>
        /// A "t" plus eight hex characters of a new GUID: short, and unlikely to repeat between
        /// runs.
        /// </summary>
        private static string Folder() => "t" + Guid.NewGuid().ToString("N").Substring(0, 8);

        [Fact]
        public async Task Kv_keys_are_put_read_listed_and_deleted_with_etags_checked()
        {
            var kv = Client(Stub).Kv;
            var folder = Folder();

            var put = await kv.PutKeyAsync(folder + "/colour", "red", cfg => cfg.Encrypt());
            await kv.PutKeyAsync(folder + "/deep/size", 3);
            Assert.True(put.IsEncrypted);
            Assert.Equal("red", (string)(await kv.GetKeyAsync(folder + "/colour")).Value);
            // A plain listing returns only direct keys, so the deep/size key shows up only in the
            // recursive count of 2.
            Assert.Equal(new[] { folder + "/colour" }, (await kv.ListKeysAsync(folder)).Values.Select(v => v.Key));
            Assert.Equal(2, (await kv.ListKeysAsync(folder, cfg => cfg.Recursive(true))).Values.Count());

            // The put with the first ETag succeeds and changes the ETag, so repeating it with the
            // old ETag fails with 412 and the stored ETag stays the updated one.
            var updated = await kv.PutKeyAsync(folder + "/colour", "blue", cfg => cfg.IfMatchETag(put.ETag));
            var stale = await Assert.ThrowsAsync<DetailedHttpRequestException>(() => kv.PutKeyAsync(folder + "/colour", "green", cfg => cfg.IfMatchETag(put.ETag)));
            Assert.Equal(HttpStatusCode.PreconditionFailed, stale.StatusCode);
            Assert.Equal(updated.ETag, (await kv.GetKeyAsync(folder + "/colour")).ETag);

            // Delete reports whether the key existed: true the first time, false after, and
            // GetKeyOrNullAsync then returns null rather than throwing.
            Assert.True(await kv.DeleteKeyAsync(folder + "/colour"));
            Assert.False(await kv.DeleteKeyAsync(folder + "/colour"));
            Assert.Null(await kv.GetKeyOrNullAsync(folder + "/colour"));
        }

        [Fact]
        public async Task My_keys_belong_to_the_caller_and_global_keys_to_everyone()
        {
            var service = Client(Stub);
            var user = Client(Stub, "ada@acme.example");
            var folder = Folder();

            // The service caller's My key is hidden from the user, while the user's Global key is
            // read by the service caller and deleted by the user.
            await service.My.PutKeyAsync(folder + "/theme", "dark");
            await user.Global.PutKeyAsync(folder + "/banner", "hello");

            Assert.Equal("dark", (string)(await service.My.GetKeyAsync(folder + "/theme")).Value);
            Assert.Null(await user.My.GetKeyOrNullAsync(folder + "/theme"));
            Assert.Equal("hello", (string)(await service.Global.GetKeyOrNullAsync(folder + "/banner")).Value);
            Assert.Single((await service.My.ListKeysAsync(folder)).Values);
            Assert.True(await user.Global.DeleteKeyAsync(folder + "/banner"));
            Assert.Null(await service.Global.GetKeyOrNullAsync(folder + "/banner"));
        }

        [Fact]
        public async Task A_client_built_from_the_tenant_record_works_on_that_tenants_keys()
        {
            // ArcFmServices finds each tenant's record through PublicTenants and builds a storage
            // client for it, so a key written for one tenant is absent for another.
            var authenticator = Stub.ServiceClient(Audience);
            var arcFm = new ArcFmServices(new ArcFmServicesConfig(authenticator, new PublicTenants(Stub.BaseUrl)));
            var key = Folder() + "/region";

            await arcFm.KvStorage("acme").Kv.PutKeyAsync(key, "north");

            Assert.Equal("north", (string)(await arcFm.KvStorage("acme").Kv.GetKeyAsync(key)).Value);
            Assert.Null(await arcFm.KvStorage("pelsavik").Kv.GetKeyOrNullAsync(key));
        }

        [Fact]
        public async Task Attachments_go_through_blob_storage_and_come_back_unless_unchanged()
        {
            var kv = Client(Stub).Kv;
            var key = Folder() + "/report";
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "first draft");
            await kv.PutKeyAsync(key, new JObject { ["title"] = "Report" });

            var uploaded = await kv.PutAttachmentAsync(key, AttachmentResource.FromFilePath(file));
            Assert.True(uploaded.Content.HasAttachment);

            var copy = new MemoryStream();
            // disposeStream: false keeps the MemoryStream readable after the download.
            var download = await kv.DownloadAttachmentAsync(key, () => copy, disposeStream: false);
            Assert.Equal("first draft", Encoding.UTF8.GetString(copy.ToArray()));

            // With the first download's ETag in If-None-Match, the answer is 304 and the stream
            // factory, which would throw, is not called.
            var again = await kv.DownloadAttachmentAsync(key, () => throw new InvalidOperationException("nothing to write"),
                cfg => cfg.IfNoneMatch(download.Headers.ETag.Tag));
            Assert.Equal(HttpStatusCode.NotModified, again.StatusCode);

            // Deleting the attachment keeps the key but clears HasAttachment; a second delete
            // returns false.
            Assert.True(await kv.DeleteAttachmentAsync(key));
            Assert.False((await kv.GetKeyAsync(key)).HasAttachment);
            Assert.False(await kv.DeleteAttachmentAsync(key));
        }

        [Fact]
        public async Task A_key_put_with_an_attachment_keeps_both()
        {
            var my = Client(Stub).My;
            var key = Folder() + "/photo";

            // The value and the attachment's stream, name and content type are sent in one call,
            // and the content type comes back with the download.
            var put = await my.PutKeyWithAttachmentAsync(key, "caption", new AttachmentResource
            {
                AttachmentStreamFactory = () => new MemoryStream(Encoding.UTF8.GetBytes("pixels")),
                AttachmentName = "photo.png",
                ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/png"),
            });

            Assert.True(put.HasAttachment);
            var copy = new MemoryStream();
            var download = await my.DownloadAttachmentAsync(key, () => copy);
            Assert.Equal("image/png", download.ContentHeaders.ContentType.MediaType);
            Assert.Equal("pixels", Encoding.UTF8.GetString(copy.ToArray()));
        }

        [Fact]
        public async Task Schemas_are_put_read_listed_and_the_nearest_one_is_found()
        {
            var schema = Client(Stub).Global.Schema;
            var folder = Folder();

            await schema.PutSchemaAsync(folder, "{\"type\":\"object\"}");
            await schema.PutSchemaAsync(folder + "/maps", "{\"type\":\"string\"}");

            Assert.Equal("string", (string)(await schema.GetSchemaAsync(folder + "/maps")).Value["type"]);
            var keys = (await schema.GetSchemaKeysAsync()).Values.ToList();
            // The nearest schema is the deepest schema folder containing the path:
            // folder/maps/north finds folder/maps, while folder/roads falls back to folder.
            Assert.Equal(folder + "/maps", KvStorageSchemaHelpers.GetNearestSchemaKey(keys, folder + "/maps/north"));
            Assert.Equal(folder, KvStorageSchemaHelpers.GetNearestSchemaKey(keys, folder + "/roads"));
            Assert.True(await schema.DeleteSchemaAsync(folder + "/maps"));
            Assert.DoesNotContain(folder + "/maps", (await schema.GetSchemaKeysAsync()).Values);
        }

        [Fact]
        public async Task Acls_are_put_read_listed_and_deleted_per_role()
        {
            var acl = Client(Stub).Acl;
            var role = "Role" + Folder();
            var policies = new Dictionary<string, IDictionary<string, KeyPolicy>>
            {
                ["kv"] = new Dictionary<string, KeyPolicy> { ["maps"] = new KeyPolicy { Privilege = AclPrivilege.Write } }
            };

            // Policies map a store name to key paths and their privileges; here the role gets
            // Write on maps in kv.
            await acl.PutAclAsync(new RoleAclResource { RoleName = role, KeyPolicies = policies });

            Assert.Equal(AclPrivilege.Write, (await acl.GetAclAsync(role)).KeyPolicies["kv"]["maps"].Privilege);
            Assert.Contains((await acl.GetAllAclsAsync()).Values, a => a.RoleName == role);
            Assert.True(await acl.DeleteAclAsync(role));
            // Once deleted, reading the role's ACL throws with 404 instead of returning null.
            Assert.Equal(HttpStatusCode.NotFound, (await Assert.ThrowsAsync<DetailedHttpRequestException>(() => acl.GetAclAsync(role))).StatusCode);
        }

        [Fact]
        public async Task Folders_form_a_tree_and_a_folder_is_deleted_with_its_keys()
        {
            var client = Client(Stub, "ada@acme.example");
            var folder = Folder();
            // The path uses the name a at two depths, so the tree must key each level by its own
            // name.
            await client.My.PutKeyAsync(folder + "/a/b/a/leaf", 1);
            await client.My.PutKeyAsync(folder + "/a/other", 2);

            // GetMyPathAsync returns the caller's folder tree; indexing by name walks down it, and
            // each node's Path is the full path from the root.
            var root = (await client.Folder.GetMyPathAsync())[folder];
            Assert.Equal(folder + "/a", root["a"].Path);
            Assert.Equal(folder + "/a/b/a", root["a"]["b"]["a"].Path);
            // b lies under a, not directly under root, so ContainsFolder looks below direct
            // children.
            Assert.True(root.ContainsFolder("b"));
            // A tree built locally from a relative path gives paths relative to its own root.
            var tree = new PathTree();
            tree.Add("a/b/a");
            Assert.Equal("a", tree["a"].Path);

            // Deleting folder/a/b removes that branch while the sibling key survives, and a second
            // delete returns false.
            Assert.True(await client.Folder.DeleteMyPathAsync(folder + "/a/b"));
            Assert.Null((await client.Folder.GetMyPathAsync())[folder]["a"]["b"]);
            Assert.NotNull(await client.My.GetKeyOrNullAsync(folder + "/a/other"));
            Assert.False(await client.Folder.DeleteMyPathAsync(folder + "/a/b"));
        }
    }
}
