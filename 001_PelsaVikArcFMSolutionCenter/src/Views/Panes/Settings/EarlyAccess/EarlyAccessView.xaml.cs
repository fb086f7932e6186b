using System.Windows.Controls;

using Akavache;

namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.Settings.EarlyAccess;

/// <summary>
///     EarlyAccessView view partial class.
/// </summary>
public partial class EarlyAccessView : UserControl
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="EarlyAccessView" /> class.
    /// </summary>
    public EarlyAccessView()
    {
        // EarlyAccessKeys, AddNew and EditDialog bind by name to the view model's members.
        InitializeComponent();
    }
}
