/*
 * WPF user control code-behind; the constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Header;

public partial class ForwardButtonView : UserControl
{
    public ForwardButtonView() => InitializeComponent();
}
