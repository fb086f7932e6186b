/*
 * Helpers that reach the stub server the way the Solution Center does. They give tenant
 * information, ArcFmServices clients, unique ids and temporary folders. They also build feed
 * entries, package attachments and the plugin NuGet package, signed or unsigned. The module
 * initializer points Akavache's BlobCache at a fresh temporary folder before any test runs.
 * TestUser gives the code under test a signed-in user of a chosen tenant without a sign-in. Its
 * tokens are added only through AddTokens, and its events and logout do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using NuGet.Common;
using NuGet.Packaging;
using NuGet.Packaging.Signing;
using NuGet.Versioning;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.KvStorage.SDK;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Tenancy.Contracts.Resources;
using PelsaVik.Tests;

namespace PelsaVik.ArcFMSolutionCenter.Tests
{
    /// <summary>
    /// The stub server's services as the Solution Center reaches them.
    /// </summary>
    internal static class TestServices
    {
        /// <summary>The application's caches (BlobCache) are kept in a folder of their own; deep links take their scheme from its last dot segment.</summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void UseOwnCaches() => Akavache.BlobCache.ApplicationName = Path.Combine(TempDirectory(), "PelsaVik.ArcFMSolutionCenter-tests");

        /// <summary>
        /// GetTenantInfo's result is cast to TenantInfoResource, the type the tests pass on.
        /// </summary>
        public static TenantInfoResource Tenant(StubServer stub, string tenantId) => (TenantInfoResource)new PublicTenants(stub.BaseUrl).GetTenantInfo(tenantId);

        /// <summary>The services as the service client sees them, over an HttpClientHandler.</summary>
        public static ArcFmServices ArcFm(StubServer stub, string secret = "service-secret")
        {
            // The service client authenticates for the key-value storage audience. A wrong secret
            // makes its calls fail, which is how the settings test reaches its cache path.
            var authenticator = stub.ServiceClient(KvStorageClients.Audience, secret);
            // Tenants are looked up from the stub's public tenant list, and requests go through a
            // plain HttpClientHandler.
            return new ArcFmServices(new ArcFmServicesConfig(authenticator, new PublicTenants(stub.BaseUrl), new HttpClientHandler()));
        }

        public static string TempDirectory()
        {
            // A GUID in the name keeps parallel tests apart. The folder exists when the path is
            // returned.
            var directory = Path.Combine(Path.GetTempPath(), "sc-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            return directory;
        }

        /// <summary>
        /// Appends the first 8 hex digits of a new GUID, so NewId("Plugin") gives "Plugin" plus 8
        /// characters.
        /// </summary>
        public static string NewId(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        /// <summary>
        /// The test plugin as a NuGet package holding its *.SolutionCenter.dll and its own copy of
        /// NuGet.Versioning; signed with a self-signed code-signing certificate unless unsigned is asked.
        /// </summary>
        public static async Task<byte[]> PluginPackage(string id, string version, bool signed = true)
        {
            // Builds the package in memory with the given id and version; Authors is filled
            // because a package needs one.
            var builder = new PackageBuilder { Id = id, Version = NuGetVersion.Parse(version), Description = "Test plugin" };
            builder.Authors.Add("PelsaVik tests");
            foreach (var file in new[] { "PelsaVik.TestPlugin.SolutionCenter.dll", "NuGet.Versioning.dll" })
            {
                // Both dlls come from the test output folder and go under lib/net10.0 in the
                // package.
                builder.Files.Add(new PhysicalPackageFile { SourcePath = Path.Combine(AppContext.BaseDirectory, file), TargetPath = "lib/net10.0/" + file });
            }
            // The unsigned package is saved first, and signing reads it and writes the signed copy
            // beside it.
            var directory = TempDirectory();
            var unsignedPath = Path.Combine(directory, "unsigned.nupkg");
            var signedPath = Path.Combine(directory, "signed.nupkg");
            using (var stream = File.Create(unsignedPath))
            {
                builder.Save(stream);
            }
            if (signed)
            {
                // A throwaway 2048-bit RSA key, used only for this package.
                using var rsa = RSA.Create(2048);
                var request = new CertificateRequest("CN=PelsaVik test plugins", rsa, System.Security.Cryptography.HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                // The enhanced key usage extension makes this the code-signing certificate the
                // summary describes.
                request.CertificateExtensions.Add(new X509EnhancedKeyUsageExtension(new OidCollection { new Oid("1.3.6.1.5.5.7.3.3") }, false));
                // Valid from five minutes ago until an hour from now, so it is already valid when
                // the package is signed.
                using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddMinutes(-5), DateTimeOffset.UtcNow.AddHours(1));
                // The third argument lets signing overwrite any existing output file.
                using var options = SigningOptions.CreateFromFilePaths(unsignedPath, signedPath, true, new X509SignatureProvider(null), NullLogger.Instance);
                using var signRequest = new AuthorSignPackageRequest(certificate, NuGet.Common.HashAlgorithmName.SHA256);
                await SigningUtility.SignAsync(options, signRequest, CancellationToken.None);
            }
            // The bytes are read before the folder is deleted; callers get only the bytes.
            var bytes = File.ReadAllBytes(signed ? signedPath : unsignedPath);
            Directory.Delete(directory, true);
            return bytes;
        }

        /// <summary>A feed entry, as kept under "SolutionCenter/&lt;id&gt;".</summary>
        public static JObject Feed(IEnumerable<string> auth0Apps, params JObject[] plugins) =>
            new JObject { ["auth0Apps"] = new JArray(auth0Apps), ["plugins"] = new JArray(plugins) };

        /// <summary>
        /// The contracts field is the major plus ".0.0", so 5 becomes "5.0.0".
        /// </summary>
        public static JObject Plugin(string version, string path, int contractsMajor) =>
            new JObject { ["version"] = version, ["path"] = path, ["contracts"] = contractsMajor + ".0.0", ["description"] = "test" };

        /// <summary>
        /// The factory makes a new MemoryStream on each call, so the upload can open the content
        /// more than once.
        /// </summary>
        public static AttachmentResource Attachment(byte[] bytes) => new AttachmentResource
        {
            AttachmentName = "plugin.nupkg",
            AttachmentStreamFactory = () => new MemoryStream(bytes),
            ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream")
        };
    }

    /// <summary>
    /// A signed-in user of the given tenant holding the service client's tokens for the given audiences.
    /// </summary>
    internal sealed class TestUser : IUserInfoProvider
    {
        /// <summary>
        /// The user has only the tenant until AddTokens fills its token cache.
        /// </summary>
        public TestUser(TenantInfoResource tenant)
        {
            User = new User { TenantInfo = tenant };
        }

        public async Task AddTokens(StubServer stub, params string[] audiences)
        {
            foreach (var audience in audiences)
            {
                // The stub's service client returns an authorization header such as "Bearer
                // <token>". Only the part after the scheme is kept as the access token for that
                // audience.
                var header = await stub.ServiceClient(audience).AuthenticateAsync();
                User.TokenCache[audience] = new TokenInfo { AccessToken = AuthenticationHeaderValue.Parse(header).Parameter };
            }
        }

        /// <summary>
        /// Fixed for the instance's lifetime.
        /// </summary>
        public Guid SessionId { get; } = Guid.NewGuid();
        public User User { get; }
        /// <summary>
        /// Always online. The four events drop their handlers, and logout and token refresh do
        /// nothing.
        /// </summary>
        public bool IsOnline => true;
        public event EventHandler<UserEventArgs> TokenRefreshed { add { } remove { } }
        public event EventHandler LoggingOut { add { } remove { } }
        public event EventHandler LoggedOut { add { } remove { } }
        public event EventHandler<ConnectionStatusEventArgs> ConnectionStatusChanged { add { } remove { } }
        public Task LogoutAsync() => Task.CompletedTask;
        public Task RequestTokenRefreshAsync() => Task.CompletedTask;
    }
}
