using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelsaVik.ArcFMSolutionCenter.ViewModels.Header;

namespace PelsaVik.ArcFMSolutionCenter.Views.Header;

public partial class SearchView : UserControl
{
    /// <summary>
    /// Caliburn.Micro matches by x:Name, so SearchBox must match its view-model member. Enter in the
    /// box (its SelectionSelected) searches; its other keys go to SearchBoxKeyDown.
    /// </summary>
    public SearchView() => InitializeComponent();

    private SearchViewModel ViewModel => DataContext as SearchViewModel;

    private void SearchBox_SelectionSelected(object sender, RoutedEventArgs e) => ViewModel?.PerformSearch();

    private void SearchBox_KeyDown(object sender, KeyEventArgs e) => ViewModel?.SearchBoxKeyDown(e);
}
