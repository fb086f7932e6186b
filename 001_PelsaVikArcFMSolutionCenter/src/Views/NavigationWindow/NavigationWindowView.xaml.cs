/*
 * Code-behind that sends window closing and clicks on back- and forward-stack entries to the
 * NavigationWindowViewModel held in DataContext. Each click handler reads the clicked DeepLinkArgs
 * from the sender's DataContext. It then takes the back path if BackStack's items contain that
 * entry, and the forward path otherwise.
 */
using System.ComponentModel;
using System.Windows;

using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.ViewModels.NavigationWindow;
using PelsaVik.WindowsPresentation.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.NavigationWindow;

/// <summary>
///     Interaction logic for NavigationWindowView.xaml
/// </summary>
public partial class NavigationWindowView : ModernWindow
{
    /// <inheritdoc />
    public NavigationWindowView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Null when DataContext is unset or of another type, so callers check it or use ?. before
    /// calling.
    /// </summary>
    private NavigationWindowViewModel ViewModel => DataContext as NavigationWindowViewModel;

    /// <summary>
    /// Passing the CancelEventArgs lets the view model set Cancel to keep the window open.
    /// </summary>
    private void OnClosing(object sender, CancelEventArgs e) => ViewModel?.OnClose(e);

    /// <summary>
    /// Goes back or forward to the clicked entry of either stack.
    /// </summary>
    private async void Navigate_Click(object sender, RoutedEventArgs e)
    {
        var entry = (DeepLinkArgs)((FrameworkElement)sender).DataContext;
        if (ViewModel == null)
            return;
        if (BackStack.Items.Contains(entry))
            await ViewModel.NavigateBack(entry);
        else
            await ViewModel.NavigateForward(entry);
    }

    private void Remove_Click(object sender, RoutedEventArgs e)
    {
        var entry = (DeepLinkArgs)((FrameworkElement)sender).DataContext;
        // Any entry not found in BackStack is treated as a forward-stack entry.
        if (BackStack.Items.Contains(entry))
            ViewModel?.RemoveBackItem(entry);
        else
            ViewModel?.RemoveForwardItem(entry);
    }
}
