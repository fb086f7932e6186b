// Stand-in for the product's monitoring service (/monitoring/), part of the stub server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace ServiceStubs
{
    /// <summary>
    /// Monitoring service: keeps each service status report, in the order received, and lists them;
    /// answers the public incident query (seed "incidents") with the Cosmos-style filter it carries:
    /// "select * from c [where c.field = 'x' | c.field in('x','y') [and ...]]".
    /// </summary>
    public partial class Program
    {
        static partial void MapMonitoring(WebApplication app, StubState state)
        {
            var reports = new ConcurrentQueue<JObject>();
            var api = app.MapGroup("/monitoring/api/v1/serviceStatus").AddEndpointFilter(state.RequireCaller);

            api.MapPut("", async (HttpContext context) =>
            {
                if (!(await StubState.ReadJson(context.Request) is JObject report) || string.IsNullOrEmpty((string)report["serviceName"]))
                {
                    return Results.BadRequest("A status report needs a serviceName.");
                }
                report["reportedBy"] = state.Caller(context)["sub"];
                report["receivedOn"] = DateTimeOffset.UtcNow.ToString("O");
                reports.Enqueue(report);
                return StubState.Json(report);
            });
            api.MapGet("", () => StubState.Json(new JObject { ["values"] = new JArray(reports.ToArray()) }));

            var incidents = new Lazy<List<JObject>>(() => state.Seed["incidents"]?.Children<JObject>().ToList() ?? new List<JObject>());
            app.MapGet("/monitoring/api/v1/incident", (string q) =>
            {
                var query = Regex.Match(q ?? "", @"^\s*select \* from c\s*(where (?<where>.+))?$", RegexOptions.IgnoreCase);
                if (!query.Success)
                {
                    return Results.BadRequest("Unsupported query.");
                }
                var filters = new List<Func<JObject, bool>>();
                foreach (var condition in query.Groups["where"].Success ? Regex.Split(query.Groups["where"].Value.Trim(), @"\s+and\s+", RegexOptions.IgnoreCase) : new string[0])
                {
                    // A condition must be c.field = 'text' or c.field in('a','b'), and conditions
                    // are joined only by AND; OR, NOT, other operators, nested paths and
                    // double-quoted strings, all valid in Cosmos DB SQL, give 400 here.
                    var clause = Regex.Match(condition, @"^c\.(?<field>\w+)\s*(=\s*'(?<value>[^']*)'|in\s*\((?<list>[^)]*)\))$", RegexOptions.IgnoreCase);
                    if (!clause.Success)
                    {
                        return Results.BadRequest("Unsupported condition: " + condition);
                    }
                    var values = clause.Groups["value"].Success
                        ? new[] { clause.Groups["value"].Value }
                        : Regex.Matches(clause.Groups["list"].Value, "'([^']*)'").Select(m => m.Groups[1].Value).ToArray();
                    var field = clause.Groups["field"].Value;
                    filters.Add(incident => values.Contains((string)incident[field]));
                }
                return StubState.Json(new JObject { ["values"] = new JArray(incidents.Value.Where(i => filters.All(f => f(i)))) });
            });
        }
    }
}
