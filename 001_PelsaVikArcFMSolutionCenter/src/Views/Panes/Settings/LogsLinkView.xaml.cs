using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.Settings;

/// <summary>
///     Presentation view for the logs link settings.
/// </summary>
public partial class LogsLinkView : UserControl
{
    /// <inheritdoc />
    public LogsLinkView()
    {
        // Loads the XAML; it names no elements, so Caliburn.Micro has nothing to bind here by
        // name.
        InitializeComponent();
    }
}
