using System.Configuration;
using PelsaVik.ArcFMSolutionCenter.Contracts;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Debugging
{
    /// <summary>
    /// On when the AdvancedDebugFeatures setting is true, the same setting the notifications read.
    /// </summary>
    public class AdvancedDebugging : IAdvancedDebugging
    {
        public AdvancedDebugging()
        {
            bool.TryParse(ConfigurationManager.AppSettings["AdvancedDebugFeatures"], out var isEnabled);
            IsEnabled = isEnabled;
        }

        public bool IsEnabled { get; }
    }
}
