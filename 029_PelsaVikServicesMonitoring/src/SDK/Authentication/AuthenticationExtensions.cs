namespace PelsaVik.Services.Monitoring.SDK.Authentication
{
    /// <summary>
    /// Holds the SDK's sign-in namespace that callers import; sign-in itself is ServiceClientBase's
    /// UseAuthenticator and UseClientCredentials.
    /// </summary>
    public static class AuthenticationExtensions
    {
    }
}
