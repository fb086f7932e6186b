/*
 * Minimal tray abstraction that accepts already-built WPF ToolBar controls.
 */
using System.Windows.Controls;

namespace PelsaVik.Desktop.Common.Interfaces.ToolBar;

public interface IToolBarTray
{
    public void AddToolBar(System.Windows.Controls.ToolBar toolBar);
}
