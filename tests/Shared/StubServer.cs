/*
 * Runs the stub services in-process for the xUnit collection and shares the running server with
 * each test class in it. xUnit calls InitializeAsync before the collection's tests and
 * DisposeAsync after them, so BaseUrl stays null until start.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace PelsaVik.Tests
{
    /// <summary>
    /// The stub server (stubs/ServiceStubs) started in-process on a free loopback port.
    /// </summary>
    public sealed class StubServer : IAsyncLifetime
    {
        private WebApplication _app;

        public string BaseUrl { get; private set; }

        /// <summary>
        /// Leading slashes are trimmed, so "/kv" and "kv" both yield BaseUrl + "/kv".
        /// </summary>
        public Uri Url(string path) => new Uri(BaseUrl + "/" + path.TrimStart('/'));

        public async Task InitializeAsync()
        {
            // Port 0 lets the OS choose a free port, which is known only after the server has
            // started.
            _app = ServiceStubs.Program.Build("--urls", "http://127.0.0.1:0");
            await _app.StartAsync();
            BaseUrl = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/');
        }

        public async Task DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }

    /// <summary>
    /// A test class on the shared stub server.
    /// </summary>
    [Collection(StubServerCollection.Name)]
    public abstract class StubServerTests
    {
        protected StubServerTests(StubServer stub)
        {
            Stub = stub;
        }

        protected StubServer Stub { get; }
    }

    [CollectionDefinition(Name)]
    public class StubServerCollection : ICollectionFixture<StubServer>
    {
        public const string Name = "stub server";
    }
}
