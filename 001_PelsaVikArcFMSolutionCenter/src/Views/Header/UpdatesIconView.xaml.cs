/*
 * Code-behind for a WPF user control; its constructor only loads the XAML.
 */
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Header;

public partial class UpdatesIconView : UserControl
{
    public UpdatesIconView() => InitializeComponent();
}
