/*
 * Pairs an already-built ToolbarTabItem with the toolbar tray it belongs to; Build returns that
 * same tab instance on every call rather than constructing one.
 */
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Interfaces.ToolBar;
using PelsaVik.WindowsPresentation.Controls;

namespace PelsaVik.Desktop.Common.Services.Implementation
{
    /// <summary>
    /// Wrapper class used internally for ordering the main toolbar tabs
    /// </summary>
    public class MainToolBarTabWrapper : IMainToolBarTab, IBuildable<ToolbarTabItem>
    {
        public MainToolBarTabWrapper(ToolbarTabItem tab, IToolBarTray tray)
        {
            ToolbarTabItem = tab;
            ToolBarTray = tray;
        }

        private ToolbarTabItem ToolbarTabItem { get; set; }

        public ToolbarTabItem Build()
        {
            return ToolbarTabItem;
        }

        public IToolBarTray ToolBarTray { get; private set; }
    }
}
