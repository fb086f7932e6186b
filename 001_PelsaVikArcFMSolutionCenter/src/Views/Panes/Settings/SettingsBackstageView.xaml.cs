using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.Settings;

/// <summary>
///     Presentation logic for the settings view.
/// </summary>
public partial class SettingsBackstageView : UserControl
{
    /// <inheritdoc />
    public SettingsBackstageView()
    {
        // The TabControl named Items binds by name; renaming it breaks the tab binding.
        this.InitializeComponent();
    }
}
