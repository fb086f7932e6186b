using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.Views.RichTextEditor.Tools;

/// <summary>
/// Interaction logic for FormatTextToolBarView.xaml
/// </summary>
public partial class FormatTextToolBarView : UserControl
{
    /// <summary>
    /// InitializeComponent loads the XAML layout; it must run first here.
    /// </summary>
    public FormatTextToolBarView()
    {
        InitializeComponent();
    }
}
