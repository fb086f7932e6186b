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
        // Loads the XAML; nothing here is named, so no member of the view model binds by name.
        InitializeComponent();
    }
}
