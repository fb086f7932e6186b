using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Header;

public partial class UserStatusView : UserControl
{
    /// <summary>
    /// The buttons and BigProfilePicture bind by x:Name to view-model members with the same names.
    /// </summary>
    public UserStatusView() => InitializeComponent();
}
