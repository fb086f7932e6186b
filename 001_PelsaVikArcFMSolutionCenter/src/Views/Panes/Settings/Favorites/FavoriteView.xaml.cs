using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.Settings.Favorites;

/// <summary>
///     Interaction logic for FavoriteView.xaml
/// </summary>
public partial class FavoriteView : UserControl
{
    /// <inheritdoc />
    public FavoriteView()
    {
        // Title and the buttons bind by name to the favourite's members of the same names.
        InitializeComponent();
    }
}
