/*
 * Contract for the main toolbar area: settable expanded and overlaying flags, plus selecting a tab
 * by its string name.
 */
using System.Windows;
using System.Windows.Controls;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.WindowsPresentation.Controls;

namespace PelsaVik.Desktop.Common.Interfaces.ToolBar;

public interface IMainToolBarRegion
{
    public bool IsExpanded { get; set; }

    public bool IsOverlaying { get; set; }

    public void SelectTab(string name);
}
