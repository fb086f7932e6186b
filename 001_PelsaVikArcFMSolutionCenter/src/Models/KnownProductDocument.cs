namespace PelsaVik.ArcFMSolutionCenter.Models;

/// <summary>
/// A product listed under the "ArcFM/ProductInfo" key: its name, the Auth0 app name tenants are
/// matched on, and the key of its icon in Icons.xaml.
/// </summary>
public class KnownProductDocument
{
    public string DisplayName { get; set; }

    public string SearchString { get; set; }

    public string IconId { get; set; }
}
