using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.Views.Toast;

/// <summary>
/// Interaction logic for InformationToastView.xaml
/// </summary>
public partial class InformationToastView : UserControl
{
    /// <summary>
    /// InitializeComponent loads the XAML; keep it first in the constructor.
    /// </summary>
    public InformationToastView()
    {
        InitializeComponent();
    }

}
