// Stand-in for the desktop self-update's release feed server (/releases/), part of the stub server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace ServiceStubs
{
    /// <summary>
    /// Release feeds for the desktop self-update, one per name under /releases/{feed}/: PUT stores a package;
    /// GET RELEASES lists the packages in the order they were stored, one "SHA1 file size" line each,
    /// unless a RELEASES file itself was PUT, which is then served as it is.
    /// </summary>
    public partial class Program
    {
        static partial void MapReleases(WebApplication app, StubState state)
        {
            var feeds = new ConcurrentDictionary<string, ReleaseFeed>(StringComparer.OrdinalIgnoreCase);

            app.MapPut("/releases/{feed}/{file}", async (HttpRequest request, string feed, string file) =>
            {
                using var buffer = new MemoryStream();
                await request.Body.CopyToAsync(buffer);
                var releaseFeed = feeds.GetOrAdd(feed, _ => new ReleaseFeed());
                lock (releaseFeed)
                {
                    if (string.Equals(file, "RELEASES", StringComparison.OrdinalIgnoreCase))
                    {
                        releaseFeed.Releases = buffer.ToArray();
                    }
                    else
                    {
                        releaseFeed.Packages.RemoveAll(p => string.Equals(p.Name, file, StringComparison.OrdinalIgnoreCase));
                        releaseFeed.Packages.Add((file, buffer.ToArray()));
                    }
                }
                return Results.NoContent();
            });

            app.MapGet("/releases/{feed}/{file}", (string feed, string file) =>
            {
                if (!feeds.TryGetValue(feed, out var releaseFeed))
                {
                    return Results.NotFound();
                }
                lock (releaseFeed)
                {
                    if (string.Equals(file, "RELEASES", StringComparison.OrdinalIgnoreCase))
                    {
                        return Results.Text(releaseFeed.Releases != null
                            ? System.Text.Encoding.UTF8.GetString(releaseFeed.Releases)
                            : string.Join("\n", releaseFeed.Packages.Select(p => $"{Convert.ToHexString(SHA1.HashData(p.Content))} {p.Name} {p.Content.Length}")));
                    }
                    var package = releaseFeed.Packages.FirstOrDefault(p => string.Equals(p.Name, file, StringComparison.OrdinalIgnoreCase));
                    return package.Content == null ? Results.NotFound() : Results.File(package.Content, "application/octet-stream");
                }
            });
        }

        private sealed class ReleaseFeed
        {
            public List<(string Name, byte[] Content)> Packages { get; } = new();

            public byte[] Releases { get; set; }
        }
    }
}
