using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.Views;

/// <summary>
/// Interaction logic for SaveCancelDeleteView.xaml
/// </summary>
public partial class SaveCancelDeleteView : UserControl
{
    /// <summary>
    /// Save, Cancel, Delete, Auxiliary and ConfirmDialog bind by Caliburn.Micro naming convention.
    /// </summary>
    public SaveCancelDeleteView()
    {
        InitializeComponent();
    }
}
