using System;
using System.Threading.Tasks;
using PelsaVik.ArcFMSolutionCenter.Services.Implementation;
using PelsaVik.Tests;
using Xunit;

namespace PelsaVik.ArcFMSolutionCenter.Tests
{
    /// <summary>
    /// Feature flags in key-value storage. The settings (KvStorageOperations, ApplicationSettingsManager)
    /// don't run here: every KvStorageOperations method names 006's ErrorNotificationViewModel, whose
    /// loading needs PresentationCore, and the background events carry a WPF BitmapImage.
    /// </summary>
    public class SettingsTests : StubServerTests
    {
        public SettingsTests(StubServer stub) : base(stub)
        {
        }

        [Fact]
        public async Task Feature_flags_come_from_key_value_storage_and_from_the_secure_cache_when_it_fails()
        {
            var flag = "SolutionCenter/" + TestServices.NewId("flag");
            await KvStorageClients.Client(Stub).Kv.PutKeyAsync("FeatureFlags/" + flag, true);
            var user = new TestUser(TestServices.Tenant(Stub, "pelsavik"));

            Assert.True(await new CachingKvStorageFeatureFlagRepository(TestServices.ArcFm(Stub), user).IsFeatureEnabledAsync(flag));

            var offline = new CachingKvStorageFeatureFlagRepository(TestServices.ArcFm(Stub, "wrong-secret"), user);
            Assert.True(await offline.IsFeatureEnabledAsync(flag));
            await Assert.ThrowsAnyAsync<Exception>(() => offline.IsFeatureEnabledAsync("SolutionCenter/" + TestServices.NewId("unknown")));
        }
    }
}
