using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Header;

/// <summary>
///     Interaction logic for AlertsView.xaml
/// </summary>
public partial class AlertsView : UserControl
{
    public AlertsView()
    {
        // Loads the XAML; Alerts shows the view model's alert badge by convention.
        InitializeComponent();
    }

}
