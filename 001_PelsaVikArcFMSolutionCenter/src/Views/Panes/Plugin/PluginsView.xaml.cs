using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.Plugin;

/// <summary>
///     Interaction logic for PluginsView.xaml
/// </summary>
public partial class PluginsView : UserControl
{
    /// <summary>
    ///     Base constructor
    /// </summary>
    public PluginsView()
    {
            // RefreshList, AddNew, AddNewIsVisible, FilterPlugins, ConfirmDialog and ItemsList each
            // bind to a matching view-model member.
            InitializeComponent();
    }
}
