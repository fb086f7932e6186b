using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.Views;

/// <summary>
/// Interaction logic for ConfirmingActionPanelView.xaml
/// </summary>
public partial class ConfirmingActionPanelView : UserControl
{
    /// <summary>
    /// The x:Name values Yes, No and ConfirmationText are matched by Caliburn.Micro convention.
    /// </summary>
    public ConfirmingActionPanelView()
    {
        InitializeComponent();
    }
}
