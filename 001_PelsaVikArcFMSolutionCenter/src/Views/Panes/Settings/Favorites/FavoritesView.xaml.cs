using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.Settings.Favorites;

/// <summary>
///     Interaction logic for FavoritesView.xaml
/// </summary>
public partial class FavoritesView : UserControl
{
    /// <inheritdoc />
    public FavoritesView()
    {
        // Favorites and EditDialog bind by name; each shows its items' or model's own view.
        InitializeComponent();
    }
}
