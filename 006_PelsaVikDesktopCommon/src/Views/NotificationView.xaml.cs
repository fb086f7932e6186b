using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.Views;

/// <summary>
/// Interaction logic for NotificationView.xaml
/// </summary>
public partial class NotificationView : UserControl
{
    /// <summary>
    /// Close, RemoveAll and Items bind to view-model members by Caliburn.Micro convention.
    /// </summary>
    public NotificationView()
    {
        InitializeComponent();
    }
}
