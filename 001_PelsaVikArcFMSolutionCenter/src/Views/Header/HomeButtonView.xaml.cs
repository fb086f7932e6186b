/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Header;

public partial class HomeButtonView : UserControl
{
    public HomeButtonView() => InitializeComponent();
}
