using NuGet.Versioning;

namespace PelsaVik.TestPlugin.SolutionCenter
{
    /// <summary>
    /// Hands out a type of an assembly its package carries a copy of, so the host sees it as its own
    /// type only when that assembly is shared with the plugin.
    /// </summary>
    public class TestPane
    {
        public object Version => NuGetVersion.Parse("1.0.0");
    }
}
