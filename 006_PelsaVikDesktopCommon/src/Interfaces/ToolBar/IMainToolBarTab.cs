/*
 * A buildable tab producing a ToolbarTabItem and exposing an IToolBarTray that accepts WPF ToolBar
 * controls.
 */
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.WindowsPresentation.Controls;

namespace PelsaVik.Desktop.Common.Interfaces.ToolBar
{
    public interface IMainToolBarTab : IBuildable<ToolbarTabItem>
    {
        IToolBarTray ToolBarTray { get; }
    }
}
