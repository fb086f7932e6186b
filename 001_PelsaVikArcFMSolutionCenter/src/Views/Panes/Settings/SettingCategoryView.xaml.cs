using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.Settings;

/// <summary>
///     Interaction logic for SettingCategoryView.xaml
/// </summary>
public partial class SettingCategoryView : UserControl
{
    /// <inheritdoc />
    public SettingCategoryView()
    {
        // The TabControl named Items binds by name, so it must match the view model.
        this.InitializeComponent();
    }
}
