namespace PelsaVik.ArcFMSolutionCenter.Messaging;

/// <summary>
/// The deep link the user just saved as a favorite.
/// </summary>
public class FavoriteAdded
{
    public string DeepLinkUri { get; set; }
}
