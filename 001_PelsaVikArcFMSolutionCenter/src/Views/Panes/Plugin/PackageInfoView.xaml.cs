using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.Plugin;

/// <summary>
///     A plugin row: its name, versions, install and uninstall, and its shortcut.
/// </summary>
public partial class PackageInfoView : UserControl
{
    /// <summary>
    ///     Base constructor
    /// </summary>
    public PackageInfoView()
    {
        InitializeComponent();
    }
}
