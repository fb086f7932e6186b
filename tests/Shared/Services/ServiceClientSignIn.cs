using PelsaVik.Services.Common.SDK.Authentication;

namespace PelsaVik.Tests
{
    /// <summary>
    /// The seed's service client ("service-client"), signed in to the stub server with client credentials.
    /// </summary>
    public static class ServiceClientSignIn
    {
        public static ClientCredentialsAuthenticator ServiceClient(this StubServer stub, string audience, string secret = "service-secret") =>
            new ClientCredentialsAuthenticator("service-client", secret, audience, stub.BaseUrl + "/auth/");
    }
}
