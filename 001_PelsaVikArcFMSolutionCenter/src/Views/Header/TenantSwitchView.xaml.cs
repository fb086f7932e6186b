using System.Windows.Controls;
using System.Windows;
using System.Windows.Input;
using PelsaVik.ArcFMSolutionCenter.ViewModels.Header;

namespace PelsaVik.ArcFMSolutionCenter.Views.Header;

public partial class TenantSwitchView : UserControl
{
    /// <summary>
    /// Controls bind by x:Name, so renaming one needs the same rename in the view model. The search
    /// box's keys are handed on even when the box handled them itself (it takes Enter to raise
    /// SelectionSelected).
    /// </summary>
    public TenantSwitchView()
    {
        InitializeComponent();
        TenantSearchBox.AddHandler(PreviewKeyDownEvent, new KeyEventHandler((sender, e) => ViewModel?.SearchBoxKeyDown(e)), true);
    }

    private TenantSwitchViewModel ViewModel => DataContext as TenantSwitchViewModel;

    /// <summary>
    /// Handling this event keeps the list from scrolling to an item when it is focused or selected.
    /// </summary>
    private void ListBoxItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e) => e.Handled = true;

    private async void ListBoxItem_Click(object sender, MouseButtonEventArgs e)
    {
        if (ViewModel != null && ((FrameworkElement)sender).DataContext is TenantViewModel tenant)
            await ViewModel.SelectTenantFromUi(tenant, true);
    }

    private async void TenantList_KeyDown(object sender, KeyEventArgs e)
    {
        if (ViewModel != null)
            await ViewModel.ListBoxKeyDown(e);
    }

    private async void TenantSearchBox_SelectionSelected(object sender, RoutedEventArgs e)
    {
        if (ViewModel != null)
            await ViewModel.SearchBoxEnterPressed();
    }
}
