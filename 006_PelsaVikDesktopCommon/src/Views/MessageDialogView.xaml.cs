using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.Views;

/// <summary>
/// Interaction logic for MessageDialogView.xaml
/// </summary>
public partial class MessageDialogView : UserControl
{
    /// <summary>
    /// The Confirm and CloseDialog buttons bind by Caliburn.Micro naming convention.
    /// </summary>
    public MessageDialogView()
    {
        InitializeComponent();
    }
}
