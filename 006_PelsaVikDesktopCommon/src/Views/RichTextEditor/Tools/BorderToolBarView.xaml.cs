using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.Views.RichTextEditor.Tools;

/// <summary>
/// Interaction logic for BorderToolBarView.xaml
/// </summary>
public partial class BorderToolBarView : UserControl
{
    /// <summary>
    /// InitializeComponent builds the BorderIcon path and the rest of the XAML.
    /// </summary>
    public BorderToolBarView()
    {
        InitializeComponent();
    }
}
