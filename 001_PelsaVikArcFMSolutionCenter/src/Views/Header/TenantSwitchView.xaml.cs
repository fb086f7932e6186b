using System.Windows.Controls;
using System.Windows;

namespace PelsaVik.ArcFMSolutionCenter.Views.Header;

public partial class TenantSwitchView : UserControl
{
    /// <summary>
    /// Controls bind by x:Name, so renaming one needs the same rename in the view model.
    /// </summary>
    public TenantSwitchView() => InitializeComponent();

    /// <summary>
    /// Handling this event keeps the list from scrolling to an item when it is focused or selected.
    /// </summary>
    private void ListBoxItem_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e) => e.Handled = true;
}
