using System.Windows;
using System.Windows.Controls;
using PelsaVik.ArcFMSolutionCenter.ViewModels;

namespace PelsaVik.ArcFMSolutionCenter.Views
{
    /// <summary>
    /// The pane host: the active pane (with the open panes as tabs when that feature is on) under
    /// the selection of plugin cards.
    /// </summary>
    public partial class SolutionCenterView : UserControl
    {
        public SolutionCenterView()
        {
            InitializeComponent();
        }

        private async void PluginCard_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is SolutionCenterViewModel viewModel && ((FrameworkElement)sender).DataContext is PluginCardViewModel card)
                await viewModel.PluginSelected(card);
        }
    }
}
