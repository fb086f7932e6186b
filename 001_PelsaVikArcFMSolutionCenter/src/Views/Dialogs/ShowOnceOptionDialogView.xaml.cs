/*
 * WPF user control code-behind whose constructor only builds the control from XAML.
 */
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Dialogs;
public partial class ShowOnceOptionDialogView : UserControl
{
    public ShowOnceOptionDialogView() => InitializeComponent();
}
