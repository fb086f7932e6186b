// Stand-in for a plain file server (/files/) that the client downloads read from, part of the stub server.
using System;
using System.Collections.Concurrent;
using System.IO;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;

namespace ServiceStubs
{
    /// <summary>
    /// A plain file store: PUT keeps a file, GET and HEAD serve it with its ETag and byte ranges.
    /// </summary>
    public partial class Program
    {
        static partial void MapFiles(WebApplication app, StubState state)
        {
            var files = new ConcurrentDictionary<string, (byte[] Content, string Etag)>(StringComparer.OrdinalIgnoreCase);
            app.MapPut("/files/{name}", async (HttpRequest request, string name) =>
            {
                using var buffer = new MemoryStream();
                await request.Body.CopyToAsync(buffer);
                files[name] = (buffer.ToArray(), $"\"{Guid.NewGuid():N}\"");
                return Results.NoContent();
            });
            app.MapMethods("/files/{name}", new[] { "GET", "HEAD" }, (string name) => files.TryGetValue(name, out var file)
                ? Results.File(file.Content, "application/octet-stream", entityTag: new EntityTagHeaderValue(file.Etag), enableRangeProcessing: true)
                : Results.NotFound());
        }
    }
}
