namespace PelsaVik.ArcFMSolutionCenter.Services
{
    /// <summary>
    /// The export under which the header's search box is shared.
    /// </summary>
    public interface ISearchManager
    {
    }
}
