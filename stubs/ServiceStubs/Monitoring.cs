using System;
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace ServiceStubs
{
    /// <summary>
    /// Monitoring service: keeps each service status report, in the order received, and lists them.
    /// </summary>
    public partial class Program
    {
        static partial void MapMonitoring(WebApplication app, StubState state)
        {
            var reports = new ConcurrentQueue<JObject>();
            var api = app.MapGroup("/monitoring/api/v1/serviceStatus").AddEndpointFilter(async (context, next) =>
                state.Caller(context.HttpContext) == null ? Results.Unauthorized() : await next(context));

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
        }
    }
}
