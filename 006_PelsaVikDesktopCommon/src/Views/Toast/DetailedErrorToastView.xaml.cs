using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.Views.Toast;

/// <summary>
/// Interaction logic for DetailedErrorToastView.xaml
/// </summary>
public partial class DetailedErrorToastView : UserControl
{
    /// <summary>
    /// InitializeComponent builds the XAML tree and must run before anything else.
    /// </summary>
    public DetailedErrorToastView()
    {
        InitializeComponent();
    }

}
