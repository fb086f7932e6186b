namespace PelsaVik.ArcFMSolutionCenter.Contracts;

public interface ISearchProvider
{
    void SearchOn(string searchString);

    void ClearSearch();

    /// <summary>
    ///     The current search string or null if no search is being performed.
    /// </summary>
    string CurrentSearch { get; }

    /// <summary>
    /// When true, search runs as the text changes instead of only when submitted.
    /// </summary>
    bool SearchOnTextChange { get; }
}
