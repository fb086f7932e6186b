using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.Views;

/// <summary>
/// Interaction logic for TextHeaderView.xaml
/// </summary>
public partial class TextHeaderView : UserControl
{
    /// <summary>
    /// The named Text block binds to a same-named view-model property.
    /// </summary>
    public TextHeaderView()
    {
        InitializeComponent();
    }
}
