using System.Configuration;

namespace PelsaVik.ArcFMSolutionCenter.Services
{
    /// <summary>
    /// The Application Insights instrumentation key, from the ApplicationInsightsKey setting (empty
    /// when unset, so telemetry goes nowhere).
    /// </summary>
    public static class ApplicationInsightsApiKey
    {
        public static string GetApiKey() => ConfigurationManager.AppSettings["ApplicationInsightsKey"] ?? string.Empty;
    }
}
