/*
 * WPF user control code-behind whose constructor just builds the control from XAML.
 */
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Header;

public partial class RefreshButtonView : UserControl
{
    public RefreshButtonView() => InitializeComponent();
}
