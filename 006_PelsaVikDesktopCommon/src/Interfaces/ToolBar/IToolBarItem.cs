namespace PelsaVik.Desktop.Common.Interfaces.ToolBar
{
    /// <summary>
    /// An item of a toolbar.
    /// </summary>
    public interface IToolBarItem
    {
    }
}
