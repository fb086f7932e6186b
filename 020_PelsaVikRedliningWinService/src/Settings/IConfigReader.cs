namespace PelsaVik.Redlining.WinService.Settings
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Abstracts the lowest-level of configuration information (app.config)
    /// </summary>
    public interface IConfigReader
    {
        /// <summary>
        /// Kept as a method rather than a property because it takes a setting name.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate")]
        string GetSetting(string name);
    }
}
