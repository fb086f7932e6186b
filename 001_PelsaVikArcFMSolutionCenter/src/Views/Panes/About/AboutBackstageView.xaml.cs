using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.About;

/// <summary>
///     Interaction logic for AboutBackstageView.xaml
/// </summary>
public partial class AboutBackstageView : UserControl
{
    /// <inheritdoc />
    public AboutBackstageView()
    {
        // The TabControl named AboutPages binds by name; it must match the view model.
        InitializeComponent();
    }
}
