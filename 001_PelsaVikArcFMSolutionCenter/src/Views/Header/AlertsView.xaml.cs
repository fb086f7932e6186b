using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Header;

/// <summary>
///     Interaction logic for AlertsView.xaml
/// </summary>
public partial class AlertsView : UserControl
{
    public AlertsView()
    {
        // Loads the XAML; no element is named, so nothing binds by convention.
        InitializeComponent();
    }

}
