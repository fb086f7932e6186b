using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.About;

/// <summary>
///     Interaction logic for AboutProductView.xaml
/// </summary>
public partial class AboutProductView : UserControl
{
    /// <inheritdoc />
    public AboutProductView()
    {
        // The three text blocks, the button and the logs link bind to view-model members of the same
        // name.
        InitializeComponent();
    }
}
