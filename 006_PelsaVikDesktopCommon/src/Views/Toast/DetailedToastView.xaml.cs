using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.Views.Toast;

/// <summary>
/// Interaction logic for DetailedToastView.xaml
/// </summary>
public partial class DetailedToastView : UserControl
{
    /// <summary>
    /// PerformAction and Close buttons bind by Caliburn.Micro convention to view-model members.
    /// </summary>
    public DetailedToastView()
    {
        InitializeComponent();
    }
}
