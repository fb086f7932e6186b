using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.Views;

/// <summary>
/// Interaction logic for MultipleChoiceDialogView.xaml
/// </summary>
public partial class MultipleChoiceDialogView : UserControl
{
    /// <summary>
    /// Caliburn.Micro matches the named Cancel and CloseDialog buttons by name.
    /// </summary>
    public MultipleChoiceDialogView()
    {
        InitializeComponent();
    }
}
