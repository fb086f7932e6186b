// Stand-in for the product's key-value storage service (/kv/), part of the stub server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Azure;
using Azure.Storage.Blobs;
using Azure.Storage.Blobs.Models;
using Azure.Storage.Sas;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace ServiceStubs
{
    /// <summary>
    /// Key-value storage: keys and schemas in memory per space (kv per tenant, my per user, global),
    /// ACLs per tenant, attachments as blobs in the azurite emulator (see .ci/azurite.sh).
    /// </summary>
    public partial class Program
    {
        /// <summary>
        /// The development-storage shortcut makes the Azure Storage client use the local emulator's
        /// well-known account and endpoints, so attachments in this stub live in the emulator and
        /// not in an Azure Storage account.
        /// </summary>
        public const string AttachmentStorage = "UseDevelopmentStorage=true";

        private sealed class KvSpace
        {
            public readonly ConcurrentDictionary<string, JObject> Keys = new ConcurrentDictionary<string, JObject>();
            public readonly ConcurrentDictionary<string, JObject> Schemas = new ConcurrentDictionary<string, JObject>();
        }

        static partial void MapKv(WebApplication app, StubState state)
        {
            var spaces = new ConcurrentDictionary<string, KvSpace>();
            var acls = new ConcurrentDictionary<string, ConcurrentDictionary<string, JToken>>(StringComparer.OrdinalIgnoreCase);
            var attachments = new Lazy<Task<BlobContainerClient>>(async () =>
            {
                var container = new BlobServiceClient(AttachmentStorage).GetBlobContainerClient("kv-attachments");
                await container.CreateIfNotExistsAsync();
                return container;
            });

            string SpaceId(HttpContext context, string space) => space switch
            {
                "kv" => "kv/" + state.TenantOf(context),
                "my" => "my/" + state.TenantOf(context) + "/" + (string)state.Caller(context)["sub"],
                "global" => "global",
                _ => null
            };

            async Task<BlobClient> Blob(string spaceId, string key) =>
                (await attachments.Value).GetBlobClient(Regex.Replace(spaceId, "[^A-Za-z0-9/_.-]", "_") + "/" + key);

            JObject Stamp(JObject resource)
            {
                resource["ts"] = DateTimeOffset.UtcNow;
                return WithEtag(resource);
            }

            bool Query(HttpContext context, string name) => string.Equals(context.Request.Query[name], "true", StringComparison.OrdinalIgnoreCase);

            async Task<IResult> Handle(HttpContext context, string space)
            {
                var spaceId = SpaceId(context, space);
                if (spaceId == null)
                {
                    return Results.NotFound();
                }
                var store = spaces.GetOrAdd(spaceId, _ => new KvSpace());
                var request = context.Request;
                var rest = request.Path.Value.Substring(("/kv/api/v1/" + space).Length).TrimStart('/');
                var method = request.Method;

                if (rest == "_schema" || rest.StartsWith("_schema/"))
                {
                    var schemaKey = rest.Length > 8 ? rest.Substring(8) : "";
                    if (method == "GET" && Query(context, "returnSchemaKeys"))
                        return StubState.Json(new JObject { ["values"] = new JArray(store.Schemas.Keys.OrderBy(k => k, StringComparer.Ordinal)) });
                    if (method == "GET")
                        return store.Schemas.TryGetValue(schemaKey, out var schema) ? StubState.Json(schema) : Results.NotFound();
                    if (method == "PUT")
                        return StubState.Json(store.Schemas[schemaKey] = Stamp(new JObject { ["key"] = schemaKey, ["value"] = await StubState.ReadJson(request) }));
                    return store.Schemas.TryRemove(schemaKey, out _) ? Results.NoContent() : Results.NotFound();
                }

                if (rest.StartsWith("_attachment/accessKey/"))
                {
                    var key = rest.Substring("_attachment/accessKey/".Length);
                    if (!store.Keys.ContainsKey(key))
                        return Results.NotFound();
                    var blob = await Blob(spaceId, key);
                    // The SAS can be signed locally because the development-storage connection
                    // string carries the emulator account's shared key; it grants read, create and
                    // write on this one blob for an hour.
                    var sas = blob.GenerateSasUri(BlobSasPermissions.Read | BlobSasPermissions.Create | BlobSasPermissions.Write, DateTimeOffset.UtcNow.AddHours(1));
                    return StubState.Json(new JObject
                    {
                        ["blobAccessToken"] = sas.Query.TrimStart('?'),
                        ["blobContainer"] = blob.BlobContainerName,
                        ["blobUri"] = blob.Uri,
                        ["blobName"] = blob.Name
                    });
                }

                if (rest.StartsWith("_attachment/"))
                {
                    var key = rest.Substring("_attachment/".Length);
                    if (!store.Keys.TryGetValue(key, out var resource))
                        return Results.NotFound();
                    var blob = await Blob(spaceId, key);
                    if (method == "PUT")
                    {
                        var flag = (await StubState.ReadJson(request))?["hasAttachment"];
                        lock (resource)
                        {
                            resource["hasAttachment"] = flag != null && (bool)flag;
                            return StubState.Json(Stamp(resource).DeepClone());
                        }
                    }
                    if (!(bool)resource["hasAttachment"])
                        return Results.NotFound();
                    if (method == "DELETE")
                    {
                        await blob.DeleteIfExistsAsync();
                        lock (resource)
                        {
                            resource["hasAttachment"] = false;
                            Stamp(resource);
                        }
                        return Results.NoContent();
                    }
                    try
                    {
                        var properties = (await blob.GetPropertiesAsync()).Value;
                        var etag = properties.ETag.ToString("H");
                        // The whole If-None-Match header must equal the blob's quoted ETag, so a
                        // list of tags, a weak tag or "*", which HTTP allows there, does not give
                        // 304 in this stub.
                        if (request.Headers.IfNoneMatch.ToString() == etag)
                        {
                            context.Response.Headers.ETag = etag;
                            return Results.StatusCode(StatusCodes.Status304NotModified);
                        }
                        var download = (await blob.DownloadStreamingAsync()).Value;
                        return Results.Stream(download.Content, properties.ContentType ?? "application/octet-stream",
                            entityTag: Microsoft.Net.Http.Headers.EntityTagHeaderValue.Parse(etag));
                    }
                    catch (RequestFailedException e) when (e.Status == 404)
                    {
                        return Results.NotFound();
                    }
                }

                if (method == "GET" && Query(context, "returnFolder"))
                {
                    var recursive = Query(context, "recursive");
                    var folders = store.Keys.Keys
                        .SelectMany(k => { var parts = k.Split('/'); return Enumerable.Range(1, parts.Length - 1).Select(n => string.Join("/", parts.Take(n))); })
                        .Where(f => (rest.Length == 0 || f.StartsWith(rest + "/")) && (recursive || f.IndexOf('/', rest.Length == 0 ? 0 : rest.Length + 1) < 0))
                        .Select(f => rest.Length == 0 ? f : f.Substring(rest.Length + 1))
                        .Distinct().OrderBy(f => f, StringComparer.Ordinal);
                    return StubState.Json(new JObject
                    {
                        ["values"] = new JArray(new JObject { ["key"] = rest, ["value"] = new JObject { ["folders"] = new JArray(folders) }, ["hasAttachment"] = false, ["isEncrypted"] = false })
                    });
                }

                if (method == "GET" && (rest.Length == 0 || rest.EndsWith("/")))
                {
                    var recursive = Query(context, "recursive");
                    var values = store.Keys.Where(p => p.Key.StartsWith(rest) && (recursive || p.Key.IndexOf('/', rest.Length) < 0))
                        .OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Value.DeepClone());
                    return StubState.Json(new JObject { ["values"] = new JArray(values) });
                }

                if (method == "GET")
                    return store.Keys.TryGetValue(rest, out var found) ? StubState.Json(found.DeepClone()) : Results.NotFound();

                if (method == "DELETE")
                {
                    var removed = Query(context, "deleteFolder")
                        ? store.Keys.Keys.Where(k => k.StartsWith(rest + "/")).ToList()
                        : new List<string> { rest };
                    var any = false;
                    foreach (var key in removed)
                    {
                        if (store.Keys.TryRemove(key, out var old))
                        {
                            any = true;
                            if ((bool)old["hasAttachment"])
                                await (await Blob(spaceId, key)).DeleteIfExistsAsync();
                        }
                    }
                    return any ? Results.NoContent() : Results.NotFound();
                }

                // PUT of a key: a raw JSON value, or multipart with a "Value" part and an "Attachment" file.
                JToken value;
                IFormFile attachment = null;
                if (request.HasFormContentType)
                {
                    var form = await request.ReadFormAsync();
                    value = JToken.Parse(form["Value"].ToString());
                    attachment = form.Files["Attachment"];
                }
                else
                {
                    value = await StubState.ReadJson(request) ?? JValue.CreateNull();
                }
                if (attachment != null)
                {
                    using var content = attachment.OpenReadStream();
                    await (await Blob(spaceId, rest)).UploadAsync(content, new BlobUploadOptions
                    {
                        HttpHeaders = new BlobHttpHeaders { ContentType = attachment.ContentType },
                        Metadata = new Dictionary<string, string> { ["OriginalFileName"] = attachment.FileName }
                    });
                }
                var ifMatch = request.Headers.IfMatch.ToString();
                lock (store)
                {
                    store.Keys.TryGetValue(rest, out var current);
                    // If-Match is taken as one string in the same way: "*" matches any kept key,
                    // and otherwise the whole header must equal the stored etag, so a header
                    // listing several tags, which HTTP allows, is compared as a whole.
                    if (ifMatch.Length > 0 && (current == null || (ifMatch != "*" && ifMatch != (string)current["etag"])))
                        return Results.StatusCode(StatusCodes.Status412PreconditionFailed);
                    var resource = Stamp(new JObject
                    {
                        ["key"] = rest,
                        ["value"] = value,
                        ["hasAttachment"] = attachment != null || (current != null && (bool)current["hasAttachment"]),
                        ["isEncrypted"] = Query(context, "encrypt")
                    });
                    store.Keys[rest] = resource;
                    return StubState.Json(resource.DeepClone());
                }
            }

            ConcurrentDictionary<string, JToken> TenantAcls(HttpContext context) =>
                acls.GetOrAdd(state.TenantOf(context), _ => new ConcurrentDictionary<string, JToken>(StringComparer.OrdinalIgnoreCase));

            var api = app.MapGroup("/kv/api/v1").AddEndpointFilter(state.RequireCaller);

            api.MapGet("/acl", (HttpContext context) => StubState.Json(new JObject
            {
                ["values"] = new JArray(TenantAcls(context)
                    .OrderBy(p => p.Key).Select(p => new JObject { ["roleName"] = p.Key, ["keyPolicies"] = p.Value }))
            }));
            api.MapGet("/acl/{role}", (HttpContext context, string role) =>
                acls.TryGetValue(state.TenantOf(context), out var roles) && roles.TryGetValue(role, out var policies)
                    ? StubState.Json(new JObject { ["roleName"] = role, ["keyPolicies"] = policies })
                    : Results.NotFound());
            api.MapPut("/acl/{role}", async (HttpContext context, string role) =>
            {
                var policies = (await StubState.ReadJson(context.Request))?["keyPolicies"] ?? new JObject();
                TenantAcls(context)[role] = policies;
                return StubState.Json(new JObject { ["roleName"] = role, ["keyPolicies"] = policies });
            });
            api.MapDelete("/acl/{role}", (HttpContext context, string role) =>
                acls.TryGetValue(state.TenantOf(context), out var roles) && roles.TryRemove(role, out _) ? Results.NoContent() : Results.NotFound());

            var verbs = new[] { "GET", "PUT", "DELETE" };
            api.MapMethods("/{space}", verbs, (HttpContext context, string space) => Handle(context, space));
            api.MapMethods("/{space}/{**rest}", verbs, (HttpContext context, string space) => Handle(context, space));
        }
    }
}
