using System.Collections.Generic;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Settings.Favorites;

/// <summary>
/// Used to check whether two FavoriteResources are equal based on their Id property.
/// </summary>
public class FavoriteDetailEquator : IEqualityComparer<FavoriteResource>
{
    /// <inheritdoc />
    public bool Equals(FavoriteResource x, FavoriteResource y) => x?.Id == y?.Id;

    /// <inheritdoc />
    public int GetHashCode(FavoriteResource obj) => obj.Id == System.Guid.Empty ? int.MinValue : obj.Id.GetHashCode();
}
