/*
 * Code-behind whose only work is building the licenses view from its XAML when the control is
 * constructed.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.ArcFMSolutionCenter.Views.Panes.About;

/// <summary>
///     Interaction logic for LicensesView.xaml
/// </summary>
public partial class LicensesView : UserControl
{
    /// <inheritdoc />
    public LicensesView()
    {
        InitializeComponent();
    }
}
