using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Header;

/// <summary>
///     Interaction logic for BackButtonView.xaml
/// </summary>
public partial class BackButtonView : UserControl
{
    public BackButtonView()
    {
        // The Back button binds by name to a matching view-model member.
        InitializeComponent();
    }

}
