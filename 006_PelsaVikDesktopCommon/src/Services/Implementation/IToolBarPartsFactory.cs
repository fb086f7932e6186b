/*
 * Creates toolbar tabs from a name and header object, and toolbars, for the toolbar composition
 * services.
 */
using System.ComponentModel.Composition;
using PelsaVik.Desktop.Common.Interfaces.ToolBar;

namespace PelsaVik.Desktop.Common.Services.Implementation
{
    public interface IToolBarPartsFactory
    {
        IMainToolBarTab CreateTab(string name, object header);

        IToolBar CreateToolBar();
    }
}
