/*
 * Returns the named appSettings value from the application configuration, or null when it is
 * absent.
 */
using System.Configuration;

namespace PelsaVik.Redlining.WinService.Settings
{
    public class AppConfigReader : IConfigReader
    {
        public string GetSetting(string name)
        {
            return ConfigurationManager.AppSettings[name];
        }
    }
}
