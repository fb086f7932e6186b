using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Header;

public partial class SearchView : UserControl
{
    /// <summary>
    /// Caliburn.Micro matches by x:Name, so SearchBox must match its view-model member.
    /// </summary>
    public SearchView() => InitializeComponent();
}
