using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.Settings.EarlyAccess;

/// <summary>
///     EarlyAccessKeyView view partial class.
/// </summary>
public partial class EarlyAccessKeyView : UserControl
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="EarlyAccessKeyView" /> class.
    /// </summary>
    public EarlyAccessKeyView()
    {
        // PackageId, Enabled and Remove bind by name to the row's members.
        InitializeComponent();
    }
}
