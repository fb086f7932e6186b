using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.LoginWindow.Incident;

/// <summary>
///     Interaction logic for IncidentListView.xaml
/// </summary>
public partial class IncidentListView : UserControl
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="IncidentListView" /> class.
    /// </summary>
    public IncidentListView()
    {
        // RefreshList and Incidents bind by name; renaming either breaks its binding.
        InitializeComponent();
    }
}
