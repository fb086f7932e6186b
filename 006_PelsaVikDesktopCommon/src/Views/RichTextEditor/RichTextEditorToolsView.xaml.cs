using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.Views.RichTextEditor;

/// <summary>
/// Interaction logic for RichTextEditorToolsView.xaml
/// </summary>
public partial class RichTextEditorToolsView : UserControl
{
    /// <summary>
    /// InitializeComponent loads this XAML layout; keep it first here.
    /// </summary>
    public RichTextEditorToolsView()
    {
        InitializeComponent();
    }
}
