/*
 * Checks the request pipeline shared by the service SDKs: token fetching and caching in
 * ClientCredentialsAuthenticator, the bearer header built from a JWT, retries of transient
 * failures, which tenant wins in the query string, and ParallelDownloader's download in parts and
 * its resume. RecordingHandler sits under the HTTP clients to count and inspect the requests sent
 * and, through FailuresLeft, to fail some of them. FailingRangeHandler wraps a recorder so that
 * one range request fails after its response has arrived.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using PelsaVik.Services.Common.ResourceObjects;
using PelsaVik.Services.Common.SDK;
using PelsaVik.Services.Common.SDK.Authentication;
using PelsaVik.Services.Common.SDK.Exceptions;
using PelsaVik.Services.Tenancy.Contracts.Resources;
using PelsaVik.Services.Tenancy.SDK;
using PelsaVik.Tests;
using Xunit;

namespace PelsaVik.Services.Tests
{
    public class ClientPipelineTests : StubServerTests
    {
        public ClientPipelineTests(StubServer stub) : base(stub)
        {
        }

        [Fact]
        public async Task A_client_credentials_token_is_fetched_once_and_fetched_again_when_it_expires()
        {
            var recorder = new RecordingHandler();
            var lasting = new ClientCredentialsAuthenticator("service-client", "service-secret", "https://tenancy.api.example/api/v1/", Stub.BaseUrl + "/auth/", recorder);
            // The sync and async calls give the same header, and the second is served from the
            // cache, so only one token request is made.
            Assert.Equal(await lasting.AuthenticateAsync(), lasting.Authenticate());
            Assert.Equal(1, recorder.CountTo("/oauth/token"));

            // Both calls for this client fetch a token, since the first is expected to have
            // expired by the second: 1 + 2 = 3 token requests.
            var expiring = new ClientCredentialsAuthenticator("short-lived-client", "short-lived-secret", "a", Stub.BaseUrl + "/auth/", recorder);
            await expiring.AuthenticateAsync();
            await expiring.AuthenticateAsync();
            Assert.Equal(3, recorder.CountTo("/oauth/token"));

            var wrong = new ClientCredentialsAuthenticator("service-client", "guess", "a", Stub.BaseUrl + "/auth/");
            // A wrong secret surfaces as a DetailedHttpRequestException with 401.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Assert.ThrowsAsync<DetailedHttpRequestException>(() => wrong.AuthenticateAsync())).StatusCode);
        }

        [Fact]
        public async Task A_jwt_is_sent_as_the_bearer_header()
        {
            var header = await new UsernamePasswordAuthenticator("ada@acme.example", "Passw0rd!", "solution-center-app", Stub.BaseUrl + "/auth/").AuthenticateAsync();
            var recorder = new RecordingHandler();
            var client = new TenancyServiceClient(recorder, new Config { BaseUrl = Stub.BaseUrl + "/tenancy/" });
            // UseJWT takes the raw token without the "Bearer " prefix, and the header sent must
            // match the one the authenticator built.
            client.UseJWT(header.Substring("Bearer ".Length));

            await client.Tenants.GetAsync("acme");

            Assert.Equal(header, recorder.Requests.Single().Headers.Authorization.ToString());
        }

        [Fact]
        public async Task Transient_failures_are_retried_up_to_MaxRetryCount()
        {
            var recorder = new RecordingHandler { FailuresLeft = 2 };
            // With MaxRetryCount 2 a request gets three tries, so two failures are absorbed and
            // the third try succeeds.
            var client = new TenancyServiceClient(recorder, new Config { BaseUrl = Stub.BaseUrl + "/tenancy/", MaxRetryCount = 2, RequestRetryDelay = 1 });
            Assert.Equal("acme", (await client.Tenants.GetPublicAsync("acme")).TenantId);

            recorder.FailuresLeft = 3;
            await Assert.ThrowsAsync<HttpRequestException>(() => client.Tenants.GetPublicAsync("acme"));
            // Three failures exhaust the three tries and the HttpRequestException escapes; 3
            // requests for the first call plus 3 for the second make 6.
            Assert.Equal(6, recorder.Requests.Count);
        }

        [Fact]
        public void The_clients_tenant_overrides_the_callers_tenant_query_parameter()
        {
            var tenant = new TenantInfoResource { TenantId = "acme" };
            var arcFm = new ArcFmServices(new ArcFmServicesConfig(new JWTAuthenticator("x"), null));
            // The service resource URL has no trailing slash; the expected URI shows the relative
            // path joined after a slash all the same.
            var client = new TenancyServiceClient(arcFm, new ServiceResource { Url = new Uri(Stub.BaseUrl + "/tenancy") }, tenant);

            var options = RequestOptions.ConfiguredBy<Options>(o => o.TenantId = "someone-else", client);

            // The tenant set on the client wins over the TenantId set on the request options, so
            // tenantId=acme appears rather than someone-else.
            Assert.Equal(Stub.BaseUrl + "/tenancy/api/v1/things?tenantId=acme", options.RequestUri(client, "api/v1/things").ToString());
        }

        [Fact]
        public async Task A_file_is_downloaded_in_parts_and_a_second_run_resumes_from_the_part_files()
        {
            // 2,500,000 bytes with a part size of at most 1,000,000 gives three parts, starting at
            // 0, 1,000,000 and 2,000,000.
            var content = RandomNumberGenerator.GetBytes(2_500_000);
            // A unique file name keeps runs apart in the shared temp folder and on the stub.
            var name = Guid.NewGuid().ToString("N") + ".tpk";
            using (var upload = new HttpClient())
            {
                (await upload.PutAsync(Stub.Url("files/" + name), new ByteArrayContent(content))).EnsureSuccessStatusCode();
            }
            var target = new FileInfo(Path.Combine(Path.GetTempPath(), name));
            ParallelDownloadRequest Request() => new ParallelDownloadRequest { Uri = Stub.Url("files/" + name), FileInfo = target, MaxRecommendedPartSize = 1_000_000 };

            // The first run loses the connection on the part that starts at byte 0, after the others are done.
            var failing = new RecordingHandler();
            var firstRun = new ParallelDownloader(new HttpClient(new FailingRangeHandler(0) { InnerHandler = failing }));
            await Assert.ThrowsAsync<HttpRequestException>(() => firstRun.DownloadAsync(Request()));
            // All three range GETs were sent in the first run, although the one from byte 0
            // failed.
            Assert.Equal(3, failing.Requests.Count(r => r.Method == HttpMethod.Get));

            var recorder = new RecordingHandler();
            // On the second run the part files from the first run are present, so only the part
            // from byte 0 is requested again before the parts are joined.
            var response = await new ParallelDownloader(new HttpClient(recorder)).DownloadWithStreamResponseAsync(Request());

            Assert.True(response.IsSuccessStatusCode);
            using (response.Stream)
            {
                // The whole stream must equal the uploaded bytes, which shows the resumed parts
                // were joined in the right order.
                Assert.Equal(content, ReadAll(response.Stream));
            }
            Assert.Equal(new long?[] { 0 }, recorder.Requests.Where(r => r.Method == HttpMethod.Get).Select(r => r.Headers.Range.Ranges.Single().From));
            target.Delete();
        }

        /// <summary>
        /// Copies what remains of the stream into memory and returns it as one array.
        /// </summary>
        private static byte[] ReadAll(Stream stream)
        {
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return buffer.ToArray();
        }

        /// <summary>
        /// An empty subclass gives RequestOptions.ConfiguredBy a concrete type to build in the
        /// tenant test.
        /// </summary>
        private class Options : RequestOptions
        {
        }

        /// <summary>
        /// Lets each request through to the inner handler, then fails only the one whose range
        /// starts at the given byte, after its response has already arrived.
        /// </summary>
        private class FailingRangeHandler : DelegatingHandler
        {
            private readonly long _from;

            public FailingRangeHandler(long from)
            {
                _from = from;
            }

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, System.Threading.CancellationToken cancellationToken)
            {
                var response = await base.SendAsync(request, cancellationToken);
                // A request without a Range header gives null here, which never equals _from, so
                // it passes through unchanged.
                if (request.Headers.Range?.Ranges.Single().From != _from)
                {
                    return response;
                }
                // Late, so that the other parts are done by then.
                await Task.Delay(500);
                throw new HttpRequestException("connection reset");
            }
        }
    }
}
