using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.Views;

/// <summary>
/// Interaction logic for CopyToClipBoardView.xaml
/// </summary>
public partial class CopyToClipBoardView : UserControl
{
    /// <summary>
    /// Caliburn.Micro binds the CopyToClipBoard button to a same-named view-model member.
    /// </summary>
    public CopyToClipBoardView()
    {
        InitializeComponent();
    }
}
