namespace PelsaVik.Desktop.Auth
{
    /// <summary>
    /// In some cases, shortly after authenticating with Auth0 you wish to do a further evaluation on the user/app before
    /// logging them in locally.  For that situation you may use this class to evaluate the user post authentication but pre local
    /// login so that an authenticated user or app might be denied access.  The errorMessage will be displayed if the user
    /// or app is denied access.
    /// </summary>
    public interface IMinimumRequirementsEvaluator
    {
        /// <summary>
        /// Evaluate the users credentials post authentication but pre local login
        /// </summary>
        /// <param name="user">The user to evaluate</param>
        /// <param name="failureMessage">An error message if needed</param>
        /// <returns>False if the user is denied access</returns>
        bool MeetsRequirements(User user, out string failureMessage);
    }
}
