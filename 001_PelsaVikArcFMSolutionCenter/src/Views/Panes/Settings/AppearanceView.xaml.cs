using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.Settings;

/// <summary>
///     The appearance settings: icon size, background image and its upload.
/// </summary>
public partial class AppearanceView : UserControl
{
    /// <inheritdoc />
    public AppearanceView()
    {
        InitializeComponent();
    }
}
