using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.Settings;

/// <summary>
///     Interaction logic for ShortcutsView.xaml
/// </summary>
public partial class ShortcutsView : UserControl
{
    /// <inheritdoc />
    public ShortcutsView()
    {
                   // Builds the markup only; no element is named, so nothing binds by convention.
                   InitializeComponent();
    }
}
