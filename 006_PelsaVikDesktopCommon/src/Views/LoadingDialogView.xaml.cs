using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.Views;

/// <summary>
/// Interaction logic for LoadingDialogView.xaml
/// </summary>
public partial class LoadingDialogView : UserControl
{
    /// <summary>
    /// Caliburn.Micro convention binds Cancel and CloseDialog to same-named view-model members.
    /// </summary>
    public LoadingDialogView()
    {
        InitializeComponent();
    }
}
