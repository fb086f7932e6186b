namespace PelsaVik.Redlining.WinService.Settings
{
    /// <summary>
    /// Reads environment variables
    /// </summary>
    public interface IEnvironmentReader
    {
        /// <summary>
        /// Returns whatever's found
        /// </summary>
        string GetEnvironmentVariable(string variable);
    }
}
