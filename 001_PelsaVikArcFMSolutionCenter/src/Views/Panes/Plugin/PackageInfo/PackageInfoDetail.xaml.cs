using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.Plugin.PackageInfo;

/// <summary>
///     Interaction logic for PackageInfoDetail.xaml
/// </summary>
public partial class PackageInfoDetail : UserControl
{
    /// <summary>
    ///     Initializes a new instance of the <see cref="PackageInfoDetail" /> class.
    /// </summary>
    public PackageInfoDetail()
    {
        // Buttons and state elements are wired by x:Name; a renamed member on either side stops
        // its binding.
        InitializeComponent();
    }
}
