using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.Views.RichTextEditor.Tools;

/// <summary>
/// Interaction logic for FontToolBarView.xaml
/// </summary>
public partial class FontToolBarView : UserControl
{
    /// <summary>
    /// InitializeComponent builds this toolbar's XAML tree before any other use.
    /// </summary>
    public FontToolBarView()
    {
        InitializeComponent();
    }
}
