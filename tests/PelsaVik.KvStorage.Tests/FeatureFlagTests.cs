/*
 * Tests the feature-flag types against key-value storage on the test server. The repository test
 * writes flags in the My, Kv and Global scopes under a random folder and checks that the most
 * personal scope holding a flag decides its value. The single-flag test reads one tenant flag,
 * then uses a client without credentials to see how a failed read reaches the error handler.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using PelsaVik.FeatureFlags;
using PelsaVik.KvStorage.SDK;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.Tests;
using Xunit;

namespace PelsaVik.KvStorage.Tests
{
    public class FeatureFlagTests : StubServerTests
    {
        public FeatureFlagTests(StubServer stub) : base(stub)
        {
        }

        [Fact]
        public async Task The_repository_prefers_my_flags_then_tenant_then_global()
        {
            var client = KvStorageClients.Client(Stub);
            var folder = "f" + Guid.NewGuid().ToString("N").Substring(0, 8);
            await client.Global.PutKeyAsync($"FeatureFlags/{folder}/mine", false);
            await client.Kv.PutKeyAsync($"FeatureFlags/{folder}/mine", false);
            await client.My.PutKeyAsync($"FeatureFlags/{folder}/mine", true);
            await client.Global.PutKeyAsync($"FeatureFlags/{folder}/tenant", true);
            await client.Kv.PutKeyAsync($"FeatureFlags/{folder}/tenant", false);
            await client.Global.PutKeyAsync($"FeatureFlags/{folder}/global", true);

            var flags = new KvStorageFeatureFlagRepository(folder, false, client);

            // "mine" is false in Global and Kv but true in My, so My wins; "tenant" is true in
            // Global but false in Kv, so Kv wins.
            Assert.True(await flags.IsFeatureEnabledAsync($"{folder}/mine"));
            Assert.False(await flags.IsFeatureEnabledAsync($"{folder}/tenant"));
            // The upper-case name still finds the lower-case key, so lookup here ignores case; an
            // unset flag reads as false.
            Assert.True(await flags.IsFeatureEnabledAsync($"{folder}/GLOBAL"));
            Assert.False(await flags.IsFeatureEnabledAsync($"{folder}/unset"));
            // With checkGlobal off, a flag set only in Global reads as false.
            Assert.False(await new KvStorageFeatureFlagRepository(folder, false, client, null, checkGlobal: false).IsFeatureEnabledAsync($"{folder}/global"));
        }

        [Fact]
        public async Task A_single_flag_reads_the_tenant_value_and_falls_back_on_an_unexpected_error()
        {
            var client = KvStorageClients.Client(Stub);
            var name = "single" + Guid.NewGuid().ToString("N");
            await client.Kv.PutKeyAsync($"FeatureFlags/{name}", true);

            // The handler rethrows, so any read error would surface when Initialization is
            // awaited.
            var flag = new KvStorageFeatureFlag(name, e => throw e, client);
            await flag.Initialization;
            Assert.True(flag.FeatureEnabled);

            Exception seen = null;
            // This client carries no token, so the read is refused with 401; the handler records
            // the exception, and the true it returns becomes the flag's value.
            var refused = new KvStorageFeatureFlag(name, e => { seen = e; return Task.FromResult(true); },
                new KvStorageClient(new Config { BaseUrl = Stub.BaseUrl + "/kv/" }));
            await refused.Initialization;
            Assert.True(refused.FeatureEnabled);
            Assert.Equal(HttpStatusCode.Unauthorized, Assert.IsType<DetailedHttpRequestException>(seen).StatusCode);
        }
    }
}
