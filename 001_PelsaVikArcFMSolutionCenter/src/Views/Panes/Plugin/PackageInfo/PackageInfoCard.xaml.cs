using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.Plugin.PackageInfo;

/// <summary>
///     Interaction logic for PackageInfoCard.xaml
/// </summary>
public partial class PackageInfoCard : UserControl
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="PackageInfoCard" /> class.
    /// </summary>
    public PackageInfoCard()
    {
        // The five state panels bind by name, so each x:Name must keep matching a view-model
        // member.
        InitializeComponent();
    }
}
