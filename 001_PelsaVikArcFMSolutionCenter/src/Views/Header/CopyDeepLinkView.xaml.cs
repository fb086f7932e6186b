/*
 * Code-behind for a WPF user control; InitializeComponent loads its XAML, nothing else.
 */
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Header;

public partial class CopyDeepLinkView : UserControl
{
    public CopyDeepLinkView() => InitializeComponent();
}
