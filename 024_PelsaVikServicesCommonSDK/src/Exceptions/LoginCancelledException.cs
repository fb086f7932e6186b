using System;

namespace PelsaVik.Services.Common.SDK.Exceptions
{
    /// <summary>
    /// The user closed the sign-in without signing in.
    /// </summary>
    public class LoginCancelledException : Exception
    {
    }
}
