using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.Views.RichTextEditor.Tools;

/// <summary>
/// Interaction logic for FillColorToolBarView.xaml
/// </summary>
public partial class FillColorToolBarView : UserControl
{
    /// <summary>
    /// InitializeComponent loads the XAML; keep it first in the constructor.
    /// </summary>
    public FillColorToolBarView()
    {
        InitializeComponent();
    }
}
