/*
 * Checks the desktop AuthenticationSettingsStorage over two SQLite-backed Akavache caches kept in
 * a temporary folder, which is deleted on dispose. Each storage is built from new cache objects on
 * the same files, so a second instance reads what the first wrote, as a later run would. The test
 * covers the defaults on first use and saving an organization name and a user with a token cache.
 * It also checks that the refresh token never appears in the plain user-account file, and that
 * setting the user to null clears it.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Akavache;
using Akavache.Sqlite3;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Auth.Desktop;
using PelsaVik.Services.Tenancy.Contracts.Resources;
using Xunit;

namespace PelsaVik.Desktop.Tests
{
    /// <summary>
    /// The sign-in settings of the desktop programs kept in the Akavache caches (stand-in files).
    /// </summary>
    public sealed class AuthenticationSettingsStorageTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// ISecureBlobCache only marks the type here; it behaves as an ordinary SQLite cache with
        /// nothing added.
        /// </summary>
        private sealed class SecureCache : SQLitePersistentBlobCache, ISecureBlobCache
        {
            public SecureCache(string file) : base(file)
            {
            }
        }

        private IBlobCache UserAccount() => new SQLitePersistentBlobCache(Path.Combine(_folder, "user.json"));

        private ISecureBlobCache Secure() => new SecureCache(Path.Combine(_folder, "secure.json"));

        [Fact]
        public async Task Settings_are_saved_loaded_and_cleared_across_runs()
        {
            var storage = new AuthenticationSettingsStorage(Secure(), UserAccount());
            // An unset organization name reads back as an empty string, while an unset user reads
            // as null.
            Assert.Equal("", await storage.GetOrganizationNameAsync());
            Assert.Null(await storage.GetUserAsync());

            var user = new User { TenantInfo = new TenantInfoResource { TenantId = "acme" } };
            user.TokenCache["https://kv.api.example/api/v1/"] = new TokenInfo { AccessToken = "access", RefreshToken = "refresh" };
            await storage.SetOrganizationNameAsync("acme");
            await storage.SetUserAsync(user);

            // A new run reads the same files; the user and its tokens are kept in the secure cache only.
            var restarted = new AuthenticationSettingsStorage(Secure(), UserAccount());
            Assert.Equal("acme", await restarted.GetOrganizationNameAsync());
            var restored = await restarted.GetUserAsync();
            Assert.Equal("refresh", restored.TokenCache["https://kv.api.example/api/v1/"].RefreshToken);
            Assert.Equal("acme", restored.TenantId);
            // The user-account file is read as raw text to show the refresh token value never
            // reached it.
            Assert.DoesNotContain("refresh", File.ReadAllText(Path.Combine(_folder, "user.json")));

            // Setting null removes the stored user, so even a new instance finds none.
            await restarted.SetUserAsync(null);
            Assert.Null(await new AuthenticationSettingsStorage(Secure(), UserAccount()).GetUserAsync());
        }
    }
}
