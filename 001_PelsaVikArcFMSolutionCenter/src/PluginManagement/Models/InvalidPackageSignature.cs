namespace PelsaVik.ArcFMSolutionCenter.PluginManagement.Models
{
    /// <summary>
    /// Carries only a message, with no inner exception or package details.
    /// </summary>
    public class InvalidPackageSignature : Exception
    {
        public InvalidPackageSignature(string message)
            : base(message)
        {
        }
    }
}
