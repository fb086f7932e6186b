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
        // RefreshList, Incidents, the filter option lists and ConfirmingActionPanel bind by name;
        // renaming one breaks its binding. The expanders open and close the filters.
        InitializeComponent();
    }
}
