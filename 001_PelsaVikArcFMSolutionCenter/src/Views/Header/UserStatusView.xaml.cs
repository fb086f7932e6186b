using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Header;

public partial class UserStatusView : UserControl
{
    /// <summary>
    /// The buttons and the Picture bind by x:Name to view-model members with the same names.
    /// </summary>
    public UserStatusView() => InitializeComponent();
}
