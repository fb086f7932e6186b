using Caliburn.Micro;

namespace PelsaVik.Desktop.Common.Interfaces
{
    /// <summary>
    /// The application's main window view model.
    /// </summary>
    public interface IShell : IViewAware
    {
    }
}
