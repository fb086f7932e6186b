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
        // Loads the XAML; its OpenLogs button binds by name to the view model's method.
        InitializeComponent();
    }
}
