/*
 * A buildable part producing a WPF ToolBar, accepting arbitrary objects as items.
 */
using System.Windows.Controls;
using PelsaVik.Desktop.Common.Composition;

namespace PelsaVik.Desktop.Common.Interfaces.ToolBar;

public interface IToolBar : IBuildable<System.Windows.Controls.ToolBar>
{
    public void AddItem(object item);
}
