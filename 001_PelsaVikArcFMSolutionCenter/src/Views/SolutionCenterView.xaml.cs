using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.ViewModels;

namespace PelsaVik.ArcFMSolutionCenter.Views
{
    /// <summary>
    /// The pane host: the active pane (with the open panes as tabs when that feature is on) under
    /// the selection of plugin cards. Hands card clicks, the mouse's side buttons, tab closes and
    /// tab drags to its SolutionCenterViewModel.
    /// </summary>
    public partial class SolutionCenterView : UserControl
    {
        public SolutionCenterView()
        {
            InitializeComponent();
        }

        private SolutionCenterViewModel ViewModel => DataContext as SolutionCenterViewModel;

        private async void PluginCard_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is SolutionCenterViewModel viewModel && ((FrameworkElement)sender).DataContext is PluginCardViewModel card)
                await viewModel.PluginSelected(card);
        }

        private async void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (ViewModel != null)
                await ViewModel.SolutionCenterMouseDown(e);
        }

        private void CloseTab_Click(object sender, RoutedEventArgs e)
        {
            ViewModel?.CloseTab(e, (ISolutionCenterPaneViewModel)((FrameworkElement)sender).DataContext);
        }

        private void Tab_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && sender is TabItem tab)
                DragDrop.DoDragDrop(tab, new DataObject(typeof(ISolutionCenterPaneViewModel), tab.DataContext), DragDropEffects.Move);
        }

        private void Tab_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetData(typeof(ISolutionCenterPaneViewModel)) is ISolutionCenterPaneViewModel moved
                && ((FrameworkElement)sender).DataContext is ISolutionCenterPaneViewModel target && moved != target)
                ViewModel?.ReorderOpenPlugins(moved, target);
        }
    }
}
