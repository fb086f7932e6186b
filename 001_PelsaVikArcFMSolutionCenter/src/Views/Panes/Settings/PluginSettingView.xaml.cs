using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.Settings;

/// <summary>
///     Interaction logic for PluginSettingView.xaml
/// </summary>
public partial class PluginSettingView : UserControl
{
    /// <inheritdoc />
    public PluginSettingView()
    {
        // The SetKeyBinding and ClearKeyBinding buttons reach the view model only through matching
        // member names.
        this.InitializeComponent();
    }
}
