/*
 * Code-behind for a WPF user control; the constructor only loads its XAML markup.
 */
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Dialogs;
public partial class EditFavoriteDialogView : UserControl
{
    public EditFavoriteDialogView() => InitializeComponent();
}
