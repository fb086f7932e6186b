using System.Windows;

using PelsaVik.WindowsPresentation.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.NavigationWindow;

/// <summary>
///     Interaction logic for NavigationWindowView.xaml
/// </summary>
public partial class NavigationWindowView : ModernWindow
{
    /// <inheritdoc />
    public NavigationWindowView()
    {
        // ExportTestPlan, ClearBackStack and ClearForwardStack buttons reach view-model actions
        // only through these exact names.
        InitializeComponent();
    }


}
