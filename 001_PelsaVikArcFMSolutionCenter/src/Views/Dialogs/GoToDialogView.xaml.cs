/*
 * Code-behind for a WPF user control that just loads its XAML layout.
 */
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Dialogs;
public partial class GoToDialogView : UserControl
{
    public GoToDialogView() => InitializeComponent();
}
