namespace PelsaVik.UserAgent.Sdk
{
    /// <summary>
    /// The sign-in changes the authenticator reports through SSOAuthenticator.LoginStatusChanged.
    /// </summary>
    public enum LoginStates
    {
        LoggedOut,
        LoggedIn,
        TokenRefreshed
    }
}
