using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.Settings;

/// <summary>
///     Interaction logic for ShortcutsView.xaml
/// </summary>
public partial class ShortcutsView : UserControl
{
    /// <inheritdoc />
    public ShortcutsView()
    {
                   // The Plugins list binds by name; each row shows its PluginSettingView.
                   InitializeComponent();
    }
}
