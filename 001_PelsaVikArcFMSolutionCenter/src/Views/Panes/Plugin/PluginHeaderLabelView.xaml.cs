using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.Plugin;

/// <summary>
///     Interaction logic for PluginHeaderLabelView.xaml
/// </summary>
public partial class PluginHeaderLabelView :UserControl
{
    /// <summary>
    ///     Base constructor
    /// </summary>
    public PluginHeaderLabelView()
    {
        // Text, ErrorContentVisible and UpdatesVisable bind by exact name; rename both sides
        // together.
        InitializeComponent();
    }
}
