// Stand-in for an ArcGIS Server site with its portal under /arcgis/: its services catalog, feature, map and
// image services, server info and health check, portal root, generateToken and community/self, on in-memory data
// seeded under "arcgis" in seed.json. Like ArcGIS, it answers failures as HTTP 200 with an
// {"error":{code,message,details}} body; a secured service asks for a token (499) and refuses an
// unknown or expired one (498).
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace ServiceStubs
{
    public partial class Program
    {
        private sealed class ArcGisLayer
        {
            public JObject Info;
            public List<JObject> Features;
            public int NextObjectId;
            public string ObjectIdField => (string)Info["objectIdField"];
            public string GlobalIdField => (string)Info["globalIdField"];
            public JObject Field(string name) =>
                Info["fields"].Children<JObject>().FirstOrDefault(f => string.Equals((string)f["name"], name, StringComparison.OrdinalIgnoreCase));
        }

        private sealed class ArcGisService
        {
            public JObject Seed;
            public List<ArcGisLayer> Layers;
            public Dictionary<int, JObject> Rasters = new Dictionary<int, JObject>();
            public int NextRasterId = 1;
            public bool Secured => (bool?)Seed["secured"] ?? false;
        }

        private sealed class ArcGisError : Exception
        {
            public ArcGisError(int code, string message, params string[] details) : base(message)
            {
                Code = code;
                Details = details;
            }

            public int Code { get; }
            public string[] Details { get; }
        }

        static partial void MapArcGis(WebApplication app, StubState state)
        {
            var seed = new Lazy<JObject>(() => (JObject)state.Seed["arcgis"]);
            var services = new Lazy<Dictionary<string, ArcGisService>>(() => seed.Value["services"].Children<JObject>().ToDictionary(
                s => (string)s["name"] + "/" + (string)s["type"],
                s => new ArcGisService
                {
                    Seed = s,
                    Layers = s["layers"]?.Children<JObject>().Select(l =>
                    {
                        var info = (JObject)l.DeepClone();
                        info.Remove("features");
                        var features = l["features"].Children<JObject>().Select(f => (JObject)f.DeepClone()).ToList();
                        return new ArcGisLayer
                        {
                            Info = info,
                            Features = features,
                            NextObjectId = features.Select(f => (int)f["attributes"][(string)info["objectIdField"]]).DefaultIfEmpty(0).Max() + 1
                        };
                    }).ToList() ?? new List<ArcGisLayer>()
                },
                StringComparer.OrdinalIgnoreCase));
            // Tokens live only in this dictionary and are checked for nothing but expiry, so a
            // token issued for a referer works from anywhere; ArcGIS binds a referer- or IP-issued
            // token to that client and refuses it when sent from elsewhere.
            var tokens = new ConcurrentDictionary<string, (string UserName, DateTimeOffset Expires)>();
            var uploads = new ConcurrentDictionary<string, JObject>();

            // Runs a handler on the request's parameters (query string, then form fields), turning an
            // ArcGisError into ArcGIS's error body.
            Func<HttpRequest, Task<IResult>> Handle(Func<Dictionary<string, string>, HttpRequest, IResult> handler) => async request =>
            {
                var parameters = request.Query.ToDictionary(q => q.Key, q => q.Value.ToString(), StringComparer.OrdinalIgnoreCase);
                if (request.HasFormContentType)
                {
                    foreach (var field in (await request.ReadFormAsync()))
                    {
                        parameters[field.Key] = field.Value.ToString();
                    }
                }
                try
                {
                    return handler(parameters, request);
                }
                catch (ArcGisError error)
                {
                    return StubState.Json(new JObject
                    {
                        ["error"] = new JObject { ["code"] = error.Code, ["message"] = error.Message, ["details"] = new JArray(error.Details) }
                    });
                }
            };

            string UserOf(Dictionary<string, string> parameters)
            {
                if (!parameters.TryGetValue("token", out var token) || token.Length == 0)
                {
                    throw new ArcGisError(499, "Token Required");
                }
                if (!tokens.TryGetValue(token, out var issued) || issued.Expires <= DateTimeOffset.UtcNow)
                {
                    throw new ArcGisError(498, "Invalid Token");
                }
                return issued.UserName;
            }

            ArcGisService Service(HttpRequest request, Dictionary<string, string> parameters)
            {
                var key = request.RouteValues["name"] + "/" + request.RouteValues["type"];
                if (!services.Value.TryGetValue(key, out var service))
                {
                    throw new ArcGisError(404, "Service not found", key);
                }
                if (service.Secured)
                {
                    UserOf(parameters);
                }
                return service;
            }

            ArcGisLayer Layer(ArcGisService service, HttpRequest request)
            {
                var id = int.Parse((string)request.RouteValues["layer"], CultureInfo.InvariantCulture);
                return service.Layers.FirstOrDefault(l => (int)l.Info["id"] == id)
                    ?? throw new ArcGisError(400, "Invalid or missing input parameters.", $"Layer {id} does not exist");
            }

            JArray ParseArray(Dictionary<string, string> parameters, string name)
            {
                try
                {
                    return parameters.TryGetValue(name, out var text) && text.Length > 0 ? JArray.Parse(text) : new JArray();
                }
                catch (Newtonsoft.Json.JsonException)
                {
                    throw new ArcGisError(400, "Unable to complete operation.", $"'{name}' is not a JSON array");
                }
            }

            bool Flag(Dictionary<string, string> parameters, string name, bool fallback) =>
                parameters.TryGetValue(name, out var text) && text.Length > 0 ? string.Equals(text, "true", StringComparison.OrdinalIgnoreCase) : fallback;

            // ---- server, portal and tokens -------------------------------------------------------
            app.MapGet("/arcgis/rest/info", () => StubState.Json(seed.Value["server"]));
            app.MapGet("/arcgis/rest/info/healthCheck", () => StubState.Json(new JObject { ["success"] = true }));
            app.MapGet("/arcgis/sharing/rest", () => StubState.Json(seed.Value["portal"]));
            app.MapPost("/arcgis/sharing/rest/generateToken", Handle((p, request) =>
            {
                p.TryGetValue("username", out var userName);
                p.TryGetValue("password", out var password);
                var user = seed.Value["users"].Children<JObject>().FirstOrDefault(u => (string)u["username"] == userName && (string)u["password"] == password)
                    ?? throw new ArcGisError(400, "Unable to generate token.", "Invalid username or password.");
                foreach (var name in new[] { "referer", "serverURL" })
                {
                    if (p.TryGetValue(name, out var url) && url.Length > 0 && !IsWebAddress(url))
                    {
                        throw new ArcGisError(400, "Unable to generate token.", $"'{name}' must be an http or https URL");
                    }
                }
                if (p.TryGetValue("client", out var client) && client == "referer" && !p.ContainsKey("referer"))
                {
                    throw new ArcGisError(400, "Unable to generate token.", "'referer' must be specified.");
                }
                // The expiration is used exactly as given, with no upper bound, unlike ArcGIS,
                // which caps token lifetime at a maximum set on the server.
                var minutes = p.TryGetValue("expiration", out var expiration) && expiration.Length > 0 ? int.Parse(expiration, CultureInfo.InvariantCulture) : 60;
                var expires = DateTimeOffset.UtcNow.AddMinutes(minutes);
                var token = Guid.NewGuid().ToString("N");
                tokens[token] = ((string)user["username"], expires);
                // "ssl" is always false here, whereas ArcGIS reports whether the token must be
                // sent over HTTPS.
                return StubState.Json(new JObject { ["token"] = token, ["expires"] = expires.ToUnixTimeMilliseconds(), ["ssl"] = false });
            }));
            app.MapGet("/arcgis/sharing/rest/community/self", Handle((p, request) =>
            {
                var userName = UserOf(p);
                var user = (JObject)seed.Value["users"].Children<JObject>().First(u => (string)u["username"] == userName).DeepClone();
                user.Remove("password");
                return StubState.Json(user);
            }));

            // ---- service and layer information ---------------------------------------------------
            app.MapGet("/arcgis/rest/services", () => StubState.Json(new JObject
            {
                ["currentVersion"] = seed.Value["server"]["currentVersion"],
                ["folders"] = new JArray(),
                ["services"] = new JArray(services.Value.Values.Select(s => new JObject { ["name"] = s.Seed["name"], ["type"] = s.Seed["type"] }))
            }));
            // Only FeatureServer, MapServer and ImageServer services are routed, and none sits
            // inside a folder, so the catalog above always lists an empty folders array; ArcGIS
            // serves other service types as well as services inside folders.
            const string ServicePath = "/arcgis/rest/services/{name}/{type:regex(^(FeatureServer|MapServer|ImageServer)$)}";
            app.MapGet(ServicePath, Handle((p, request) =>
            {
                var service = Service(request, p);
                var info = (JObject)service.Seed["info"].DeepClone();
                if (service.Seed["layers"] != null)
                {
                    // Every layer entry gets a fixed parentLayerId of -1 and defaultVisibility of
                    // true, and tables is always empty, unlike ArcGIS, which reports each layer's
                    // real nesting, visibility and the service's tables.
                    info["layers"] = new JArray(service.Layers.Select(l => new JObject
                    {
                        ["id"] = l.Info["id"], ["name"] = l.Info["name"], ["type"] = l.Info["type"], ["geometryType"] = l.Info["geometryType"],
                        ["parentLayerId"] = -1, ["defaultVisibility"] = true
                    }));
                    info["tables"] = new JArray();
                }
                return StubState.Json(info);
            }));
            app.MapGet(ServicePath + "/{layer:int}", Handle((p, request) => StubState.Json(Layer(Service(request, p), request).Info)));

            // ---- query -----------------------------------------------------------------------------
            app.MapMethods(ServicePath + "/{layer:int}/query", new[] { "GET", "POST" }, Handle((p, request) =>
            {
                // Only where and objectIds filter the results here; geometry and other spatial
                // filters, orderByFields, returnCountOnly, returnIdsOnly and outStatistics are
                // ignored, while ArcGIS applies all of them.
                var service = Service(request, p);
                var layer = Layer(service, request);
                var hasWhere = p.TryGetValue("where", out var where) && where.Length > 0;
                var hasIds = p.TryGetValue("objectIds", out var objectIds) && objectIds.Length > 0;
                if (!hasWhere && !hasIds)
                {
                    throw new ArcGisError(400, "Unable to perform query. Please check your parameters.", "'where' or 'objectIds' must be specified");
                }
                var outFields = p.TryGetValue("outFields", out var outFieldsText) && outFieldsText.Length > 0
                    ? outFieldsText.Split(',').Select(f => f.Trim()).ToArray()
                    : new[] { layer.ObjectIdField };
                var fields = outFields.Contains("*")
                    ? layer.Info["fields"].Children<JObject>().ToList()
                    : outFields.Select(f => layer.Field(f) ?? throw new ArcGisError(400, "Unable to perform query. Please check your parameters.", $"'{f}' is not a field")).ToList();
                lock (service)
                {
                    var matches = Select(layer, hasWhere ? where : null, hasIds ? objectIds : null).ToList();
                    var offset = p.TryGetValue("resultOffset", out var offsetText) && offsetText.Length > 0 ? int.Parse(offsetText, CultureInfo.InvariantCulture) : 0;
                    var maxRecordCount = (int)layer.Info["maxRecordCount"];
                    var count = p.TryGetValue("resultRecordCount", out var countText) && countText.Length > 0
                        ? Math.Min(int.Parse(countText, CultureInfo.InvariantCulture), maxRecordCount)
                        : maxRecordCount;
                    var returnGeometry = Flag(p, "returnGeometry", true);
                    var page = matches.Skip(offset).Take(count).Select(f =>
                    {
                        var feature = new JObject
                        {
                            ["attributes"] = new JObject(fields.Select(field => new JProperty((string)field["name"], f["attributes"][(string)field["name"]]?.DeepClone())))
                        };
                        if (returnGeometry && f["geometry"] != null)
                        {
                            feature["geometry"] = f["geometry"].DeepClone();
                        }
                        return feature;
                    });
                    var result = new JObject
                    {
                        ["objectIdFieldName"] = layer.ObjectIdField,
                        ["globalIdFieldName"] = layer.GlobalIdField ?? "",
                        ["geometryType"] = layer.Info["geometryType"],
                        ["spatialReference"] = service.Seed["info"]["spatialReference"],
                        ["fields"] = new JArray(fields.Select(f => new JObject { ["name"] = f["name"], ["type"] = f["type"], ["alias"] = f["alias"] })),
                        ["features"] = new JArray(page)
                    };
                    if (offset + count < matches.Count)
                    {
                        result["exceededTransferLimit"] = true;
                    }
                    return StubState.Json(result);
                }
            }));

            // ---- feature service edits -------------------------------------------------------------
            app.MapPost(ServicePath + "/{layer:int}/addFeatures", Handle((p, request) =>
            {
                var service = Service(request, p);
                var layer = Layer(service, request);
                var edits = new JArray(new JObject { ["id"] = layer.Info["id"], ["adds"] = ParseArray(p, "features") });
                var results = ApplyEdits(service, edits, Flag(p, "rollbackOnFailure", true), false);
                return StubState.Json(new JObject { ["addResults"] = results[0]["addResults"] });
            }));
            app.MapPost(ServicePath + "/{layer:int}/deleteFeatures", Handle((p, request) =>
            {
                var service = Service(request, p);
                var layer = Layer(service, request);
                var hasWhere = p.TryGetValue("where", out var where) && where.Length > 0;
                var hasIds = p.TryGetValue("objectIds", out var objectIds) && objectIds.Length > 0;
                if (!hasWhere && !hasIds)
                {
                    throw new ArcGisError(400, "Unable to complete operation.", "'where' or 'objectIds' must be specified");
                }
                lock (service)
                {
                    var deleted = Select(layer, hasWhere ? where : null, hasIds ? objectIds : null).ToList();
                    layer.Features.RemoveAll(deleted.Contains);
                    return StubState.Json(new JObject
                    {
                        ["deleteResults"] = new JArray(deleted.Select(f => Success(layer, f))),
                        ["success"] = true
                    });
                }
            }));
            app.MapPost(ServicePath + "/applyEdits", Handle((p, request) =>
            {
                var service = Service(request, p);
                return StubState.Json(ApplyEdits(service, ParseArray(p, "edits"), Flag(p, "rollbackOnFailure", true), Flag(p, "useGlobalIds", false)));
            }));

            // ---- map export: a blank image of the requested size -----------------------------------
            app.MapGet(ServicePath + "/export", Handle((p, request) =>
            {
                // The image is always a fully transparent PNG, whatever the bbox and layers, where
                // ArcGIS draws the map; with f=json the href points back at this same endpoint
                // with f=image rather than at an image file in ArcGIS's output directory, and no
                // scale is returned.
                var service = Service(request, p);
                var box = (p.TryGetValue("bbox", out var bbox) ? bbox : "").Split(',');
                var numbers = box.Select(n => double.TryParse(n, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : double.NaN).ToArray();
                if (numbers.Length != 4 || numbers.Any(double.IsNaN) || numbers[0] >= numbers[2] || numbers[1] >= numbers[3])
                {
                    throw new ArcGisError(400, "Unable to complete operation.", $"Invalid bbox '{bbox}'");
                }
                var size = (p.TryGetValue("size", out var sizeText) ? sizeText : "400,400").Split(',').Select(int.Parse).ToArray();
                if (size.Length != 2 || size[0] < 1 || size[1] < 1 || size[0] > (int)service.Seed["info"]["maxImageWidth"] || size[1] > (int)service.Seed["info"]["maxImageHeight"])
                {
                    throw new ArcGisError(400, "Unable to complete operation.", $"Invalid size '{sizeText}'");
                }
                if (p.TryGetValue("f", out var format) && format == "json")
                {
                    return StubState.Json(new JObject
                    {
                        ["href"] = request.Path + QueryString.Create(p.Where(kv => kv.Key != "f").Append(new KeyValuePair<string, string>("f", "image"))).ToString(),
                        ["width"] = size[0], ["height"] = size[1],
                        ["extent"] = new JObject { ["xmin"] = numbers[0], ["ymin"] = numbers[1], ["xmax"] = numbers[2], ["ymax"] = numbers[3] }
                    });
                }
                return Results.File(BlankPng(size[0], size[1]), "image/png");
            }));

            // ---- image service: uploads and rasters ------------------------------------------------
            app.MapPost(ServicePath + "/uploads/upload", Handle((p, request) =>
            {
                Service(request, p);
                var file = request.Form.Files["file"] ?? throw new ArcGisError(400, "Unable to upload item.", "'file' must be specified");
                using var content = new MemoryStream();
                file.CopyTo(content);
                // Only the file's name and byte count are kept and the content is discarded,
                // unlike ArcGIS, which stores the uploaded file so that later add or update calls
                // can read it.
                var item = new JObject
                {
                    ["itemID"] = "i" + Guid.NewGuid().ToString("N"),
                    ["itemName"] = file.FileName,
                    ["description"] = p.TryGetValue("description", out var description) ? description : "",
                    ["date"] = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
                    ["committed"] = true,
                    ["size"] = content.Length
                };
                uploads[(string)item["itemID"]] = item;
                return StubState.Json(new JObject { ["success"] = true, ["item"] = item });
            }));
            app.MapPost(ServicePath + "/add", Handle((p, request) =>
            {
                // Each source is only recorded with its rasterType and attributes under a new
                // raster id, and no raster data is read; ArcGIS processes the rasters into the
                // image service.
                var service = Service(request, p);
                if (!p.TryGetValue("rasterType", out var rasterType) || rasterType.Length == 0)
                {
                    throw new ArcGisError(400, "Unable to add rasters.", "'rasterType' must be specified");
                }
                var sources = RasterSources(p, uploads);
                if (sources.Count == 0)
                {
                    throw new ArcGisError(400, "Unable to add rasters.", "'itemIds' or 'serviceUrl' must be specified");
                }
                lock (service)
                {
                    return StubState.Json(new JObject
                    {
                        ["addResults"] = new JArray(sources.Select(source =>
                        {
                            var id = service.NextRasterId++;
                            source["rasterType"] = rasterType;
                            source["attributes"] = p.TryGetValue("attributes", out var attributes) ? JObject.Parse(attributes) : new JObject();
                            service.Rasters[id] = source;
                            return new JObject { ["rasterId"] = id, ["success"] = true };
                        }))
                    });
                }
            }));
            app.MapPost(ServicePath + "/update", Handle((p, request) =>
            {
                var service = Service(request, p);
                if (!p.TryGetValue("rasterId", out var rasterIdText) || !int.TryParse(rasterIdText, out var rasterId))
                {
                    throw new ArcGisError(400, "Unable to update raster.", "'rasterId' must be specified");
                }
                var sources = RasterSources(p, uploads);
                lock (service)
                {
                    if (!service.Rasters.TryGetValue(rasterId, out var raster))
                    {
                        return StubState.Json(new JObject { ["updateResults"] = new JArray(Failure(rasterId, 1019, $"Raster {rasterId} does not exist")) });
                    }
                    foreach (var property in sources.SelectMany(s => s.Properties()).ToList())
                    {
                        raster[property.Name] = property.Value;
                    }
                    if (p.TryGetValue("attributes", out var attributes))
                    {
                        ((JObject)raster["attributes"]).Merge(JObject.Parse(attributes));
                    }
                    return StubState.Json(new JObject { ["updateResults"] = new JArray(new JObject { ["rasterId"] = rasterId, ["success"] = true }) });
                }
            }));
            app.MapPost(ServicePath + "/delete", Handle((p, request) =>
            {
                var service = Service(request, p);
                var ids = (p.TryGetValue("rasterIds", out var text) ? text : "").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
                if (ids.Count == 0)
                {
                    throw new ArcGisError(400, "Unable to delete rasters.", "'rasterIds' must be specified");
                }
                lock (service)
                {
                    return StubState.Json(new JObject
                    {
                        ["deleteResults"] = new JArray(ids.Select(id => service.Rasters.Remove(id)
                            ? new JObject { ["objectId"] = id, ["success"] = true }
                            : Failure(id, 1019, $"Raster {id} does not exist")))
                    });
                }
            }));
        }

        private static bool IsWebAddress(string text) =>
            Uri.TryCreate(text, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

        /// <summary>The raster sources named by itemIds (uploaded items) and serviceUrl.</summary>
        private static List<JObject> RasterSources(Dictionary<string, string> p, ConcurrentDictionary<string, JObject> uploads)
        {
            var sources = new List<JObject>();
            foreach (var itemId in (p.TryGetValue("itemIds", out var itemIds) ? itemIds : "").Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                if (!uploads.ContainsKey(itemId))
                {
                    throw new ArcGisError(400, "Unable to add rasters.", $"Item '{itemId}' was not uploaded");
                }
                sources.Add(new JObject { ["itemId"] = itemId });
            }
            if (p.TryGetValue("serviceUrl", out var serviceUrl) && serviceUrl.Length > 0)
            {
                if (!IsWebAddress(serviceUrl))
                {
                    throw new ArcGisError(400, "Unable to add rasters.", $"Invalid serviceUrl {serviceUrl}");
                }
                sources.Add(new JObject { ["serviceUrl"] = serviceUrl });
            }
            return sources;
        }

        private static JObject Failure(int objectId, int code, string description) => new JObject
        {
            ["objectId"] = objectId, ["success"] = false, ["error"] = new JObject { ["code"] = code, ["description"] = description }
        };

        private static JObject Success(ArcGisLayer layer, JObject feature)
        {
            var result = new JObject { ["objectId"] = feature["attributes"][layer.ObjectIdField], ["success"] = true };
            if (layer.GlobalIdField != null)
            {
                result["globalId"] = feature["attributes"][layer.GlobalIdField];
            }
            return result;
        }

        /// <summary>
        /// The features matching a where clause (conditions "field op literal", "field IS [NOT] NULL"
        /// or 1=1, joined by AND) and a comma-separated list of object ids.
        /// </summary>
        private static IEnumerable<JObject> Select(ArcGisLayer layer, string where, string objectIds)
        {
            // The where clause accepts only AND-joined comparisons against quoted strings or
            // numbers, IS [NOT] NULL and 1=1; ArcGIS accepts a much wider SQL subset, including
            // OR, LIKE, IN and parentheses, which are rejected here as an invalid where clause.
            var conditions = new List<Func<JObject, bool>>();
            if (where != null)
            {
                var pattern = new Regex(@"\G\s*(?:(?<=\S\s*)AND\s+)?(?:(?<all>1\s*=\s*1)|(?<field>\w+)\s*(?<op>=|<>|!=|>=|<=|>|<)\s*(?<value>'(?:[^']|'')*'|-?\d+(?:\.\d+)?)|(?<nullField>\w+)\s+IS\s+(?<not>NOT\s+)?NULL)\s*", RegexOptions.IgnoreCase);
                var position = 0;
                for (var match = pattern.Match(where); match.Success && match.Length > 0; match = match.NextMatch())
                {
                    position = match.Index + match.Length;
                    if (match.Groups["all"].Success)
                    {
                        continue;
                    }
                    var name = match.Groups["field"].Success ? match.Groups["field"].Value : match.Groups["nullField"].Value;
                    var field = layer.Field(name) ?? throw new ArcGisError(400, "Unable to perform query. Invalid where clause.", $"'{name}' is not a field of layer {layer.Info["id"]}");
                    name = (string)field["name"];
                    if (match.Groups["nullField"].Success)
                    {
                        var isNull = !match.Groups["not"].Success;
                        conditions.Add(f => (f["attributes"][name] == null || f["attributes"][name].Type == JTokenType.Null) == isNull);
                        continue;
                    }
                    var literal = match.Groups["value"].Value;
                    var op = match.Groups["op"].Value;
                    conditions.Add(f => Compare(f["attributes"][name], literal, op));
                }
                if (position != where.Length)
                {
                    throw new ArcGisError(400, "Unable to perform query. Invalid where clause.", where);
                }
            }
            if (objectIds != null)
            {
                var ids = new HashSet<long>(objectIds.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(id => long.Parse(id.Trim(), CultureInfo.InvariantCulture)));
                conditions.Add(f => ids.Contains((long)f["attributes"][layer.ObjectIdField]));
            }
            return layer.Features.Where(f => conditions.All(c => c(f)));
        }

        private static bool SameId(JToken stored, JToken given) =>
            given != null && given.Type != JTokenType.Null && (Guid.TryParse(stored.ToString(), out var a) && Guid.TryParse(given.ToString(), out var b)
                ? a == b
                : stored.ToString() == given.ToString());

        private static bool Compare(JToken value, string literal, string op)
        {
            if (value == null || value.Type == JTokenType.Null)
            {
                return false;
            }
            int order;
            if (literal.StartsWith("'"))
            {
                order = string.Compare(value.ToString(), literal.Substring(1, literal.Length - 2).Replace("''", "'"), StringComparison.OrdinalIgnoreCase);
            }
            else if (value.Type == JTokenType.Integer || value.Type == JTokenType.Float)
            {
                order = ((double)value).CompareTo(double.Parse(literal, CultureInfo.InvariantCulture));
            }
            else
            {
                return false;
            }
            switch (op)
            {
                case "=": return order == 0;
                case "<>":
                case "!=": return order != 0;
                case ">": return order > 0;
                case "<": return order < 0;
                case ">=": return order >= 0;
                default: return order <= 0;
            }
        }

        /// <summary>
        /// Applies adds, updates and deletes ([{id, adds, updates, deletes}]) on copies of the layers'
        /// features; the copies replace the layers unless an edit failed under rollbackOnFailure, in
        /// which case every result reports failure.
        /// </summary>
        private static JArray ApplyEdits(ArcGisService service, JArray edits, bool rollbackOnFailure, bool useGlobalIds)
        {
            lock (service)
            {
                var working = new Dictionary<ArcGisLayer, (List<JObject> Features, int NextObjectId)>();
                var results = new JArray();
                var failed = false;
                foreach (var edit in edits.Children<JObject>())
                {
                    var layerId = (int?)edit["id"];
                    var layer = service.Layers.FirstOrDefault(l => (int)l.Info["id"] == layerId)
                        ?? throw new ArcGisError(400, "Unable to complete operation.", $"Layer {layerId} does not exist");
                    if (!working.TryGetValue(layer, out var copy))
                    {
                        copy = (layer.Features.Select(f => (JObject)f.DeepClone()).ToList(), layer.NextObjectId);
                    }
                    var addResults = new JArray();
                    foreach (var add in edit["adds"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                    {
                        var id = copy.NextObjectId++;
                        try
                        {
                            var attributes = Validate(layer, (JObject)add["attributes"] ?? new JObject());
                            attributes[layer.ObjectIdField] = id;
                            if (layer.GlobalIdField != null && (!useGlobalIds || attributes[layer.GlobalIdField] == null))
                            {
                                attributes[layer.GlobalIdField] = Guid.NewGuid().ToString("B").ToUpperInvariant();
                            }
                            var feature = new JObject { ["attributes"] = attributes, ["geometry"] = add["geometry"] };
                            copy.Features.Add(feature);
                            addResults.Add(Success(layer, feature));
                        }
                        catch (ArcGisError error)
                        {
                            addResults.Add(Failure(id, error.Code, error.Message));
                        }
                    }
                    var updateResults = new JArray();
                    foreach (var update in edit["updates"]?.Children<JObject>() ?? Enumerable.Empty<JObject>())
                    {
                        var key = useGlobalIds ? layer.GlobalIdField : layer.ObjectIdField;
                        var attributes = (JObject)update["attributes"] ?? new JObject();
                        var target = copy.Features.FirstOrDefault(f => SameId(f["attributes"][key], attributes.GetValue(key, StringComparison.OrdinalIgnoreCase)));
                        try
                        {
                            if (target == null)
                            {
                                throw new ArcGisError(1019, "Object is missing.");
                            }
                            attributes = Validate(layer, attributes);
                            attributes.Remove(layer.ObjectIdField);
                            if (layer.GlobalIdField != null)
                            {
                                attributes.Remove(layer.GlobalIdField);
                            }
                            ((JObject)target["attributes"]).Merge(attributes);
                            if (update["geometry"] != null)
                            {
                                target["geometry"] = update["geometry"];
                            }
                            updateResults.Add(Success(layer, target));
                        }
                        catch (ArcGisError error)
                        {
                            updateResults.Add(Failure((int?)target?["attributes"][layer.ObjectIdField] ?? -1, error.Code, error.Message));
                        }
                    }
                    var deleteResults = new JArray();
                    var deletes = edit["deletes"] is JValue list
                        ? new JArray(((string)list).Split(',', StringSplitOptions.RemoveEmptyEntries).Select(d => d.Trim()))
                        : (JArray)edit["deletes"] ?? new JArray();
                    foreach (var delete in deletes)
                    {
                        var key = useGlobalIds ? layer.GlobalIdField : layer.ObjectIdField;
                        var target = copy.Features.FirstOrDefault(f => SameId(f["attributes"][key], delete));
                        if (target == null)
                        {
                            deleteResults.Add(Failure(useGlobalIds ? -1 : (int)delete, 1019, "Object is missing."));
                            continue;
                        }
                        copy.Features.Remove(target);
                        deleteResults.Add(Success(layer, target));
                    }
                    working[layer] = copy;
                    failed |= addResults.Concat(updateResults).Concat(deleteResults).Any(r => !(bool)r["success"]);
                    results.Add(new JObject { ["id"] = layerId, ["addResults"] = addResults, ["updateResults"] = updateResults, ["deleteResults"] = deleteResults });
                }
                if (failed && rollbackOnFailure)
                {
                    foreach (var result in results.SelectMany(r => r.Children<JProperty>()).Where(p => p.Value is JArray).SelectMany(p => p.Value.Children<JObject>()))
                    {
                        if ((bool)result["success"])
                        {
                            result["success"] = false;
                            result["error"] = new JObject { ["code"] = 1003, ["description"] = "Operation rolled back." };
                        }
                    }
                    return results;
                }
                foreach (var pair in working)
                {
                    pair.Key.Features = pair.Value.Features;
                    pair.Key.NextObjectId = pair.Value.NextObjectId;
                }
                return results;
            }
        }

        /// <summary>
        /// Checks each attribute against the layer's fields and returns them under the fields' own
        /// names, GUIDs as upper-case braced text.
        /// </summary>
        private static JObject Validate(ArcGisLayer layer, JObject attributes)
        {
            var result = new JObject();
            foreach (var attribute in attributes.Properties())
            {
                var field = layer.Field(attribute.Name) ?? throw new ArcGisError(1000, $"Attribute field '{attribute.Name}' does not exist in layer {layer.Info["id"]}.");
                var value = attribute.Value;
                var type = (string)field["type"];
                var valid = value.Type == JTokenType.Null || type switch
                {
                    "esriFieldTypeSmallInteger" or "esriFieldTypeInteger" or "esriFieldTypeOID" or "esriFieldTypeDate" => value.Type == JTokenType.Integer,
                    "esriFieldTypeSingle" or "esriFieldTypeDouble" => value.Type == JTokenType.Integer || value.Type == JTokenType.Float,
                    "esriFieldTypeString" => value.Type == JTokenType.String,
                    "esriFieldTypeGUID" or "esriFieldTypeGlobalID" => Guid.TryParse((string)value, out _),
                    _ => true
                };
                if (!valid)
                {
                    throw new ArcGisError(1000, $"Value '{value}' is not valid for field '{field["name"]}' of type {type}.");
                }
                result[(string)field["name"]] = value.Type != JTokenType.Null && (type == "esriFieldTypeGUID" || type == "esriFieldTypeGlobalID")
                    ? Guid.Parse((string)value).ToString("B").ToUpperInvariant()
                    : value.DeepClone();
            }
            return result;
        }

        /// <summary>A fully transparent PNG (RGBA) of the given size.</summary>
        private static byte[] BlankPng(int width, int height)
        {
            using var compressed = new MemoryStream();
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Fastest, true))
            {
                zlib.Write(new byte[(width * 4 + 1) * height]);
            }
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = 8;
            header[9] = 6;
            using var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            foreach (var (type, data) in new[] { ("IHDR", header), ("IDAT", compressed.ToArray()), ("IEND", Array.Empty<byte>()) })
            {
                var chunk = new byte[8 + data.Length + 4];
                BinaryPrimitives.WriteInt32BigEndian(chunk, data.Length);
                Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
                data.CopyTo(chunk, 8);
                var crc = 0xFFFFFFFFu;
                foreach (var b in chunk.AsSpan(4, 4 + data.Length))
                {
                    crc ^= b;
                    for (var k = 0; k < 8; k++)
                    {
                        crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                    }
                }
                BinaryPrimitives.WriteUInt32BigEndian(chunk.AsSpan(8 + data.Length), ~crc);
                png.Write(chunk);
            }
            return png.ToArray();
        }
    }
}
