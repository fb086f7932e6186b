using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.Views;

/// <summary>
///     Interaction logic for ConfirmationDialogView.xaml
/// </summary>
public partial class ConfirmationDialogView : UserControl
{
    /// <summary>
    /// Caliburn.Micro binds x:Name elements like Confirm and Deny to view-model members by name.
    /// </summary>
    public ConfirmationDialogView()
    {
        InitializeComponent();
    }
}
