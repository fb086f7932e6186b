// Stand-in for the product's cloud services (tenancy, access, key-value storage, redlining, monitoring),
// their sign-in endpoints and an ArcGIS Server, on in-memory stores seeded from seed.json.
// Each area lives in its own file and fills the partial method below that maps it.
using System;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;

namespace ServiceStubs
{
    public partial class Program
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        /// <summary>
        /// Builds the server; without --urls it listens on http://127.0.0.1:5080.
        /// Tests pass "--urls http://127.0.0.1:0" and read the chosen address from <see cref="StubState.BaseUrl"/>.
        /// </summary>
        public static WebApplication Build(params string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (!args.Any(a => a.StartsWith("--urls")))
            {
                builder.WebHost.UseUrls("http://127.0.0.1:5080");
            }
            var app = builder.Build();
            var state = new StubState(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")),
                () => app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First());
            app.Use(async (context, next) =>
            {
                context.Items[nameof(StubState)] = state;
                await next();
            });
            MapAuth(app, state);
            MapSignIn(app, state);
            MapTenancy(app, state);
            MapFiles(app, state);
            MapAccess(app, state);
            MapKv(app, state);
            MapRedlining(app, state);
            MapArcGis(app, state);
            MapMonitoring(app, state);
            MapBus(app, state);
            MapReleases(app, state);
            return app;
        }

        static partial void MapAuth(WebApplication app, StubState state);
        static partial void MapSignIn(WebApplication app, StubState state);
        static partial void MapTenancy(WebApplication app, StubState state);
        static partial void MapFiles(WebApplication app, StubState state);
        static partial void MapAccess(WebApplication app, StubState state);
        static partial void MapKv(WebApplication app, StubState state);
        static partial void MapRedlining(WebApplication app, StubState state);
        static partial void MapArcGis(WebApplication app, StubState state);
        static partial void MapMonitoring(WebApplication app, StubState state);
        static partial void MapBus(WebApplication app, StubState state);
        static partial void MapReleases(WebApplication app, StubState state);
    }
}
