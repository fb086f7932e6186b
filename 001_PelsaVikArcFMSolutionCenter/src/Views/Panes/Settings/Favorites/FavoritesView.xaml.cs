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
        // Loads the XAML; with no named elements, no binding happens by name here.
        InitializeComponent();
    }
}
