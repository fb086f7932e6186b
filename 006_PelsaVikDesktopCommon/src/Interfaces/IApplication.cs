using System.Windows;

namespace PelsaVik.Desktop.Common.Interfaces
{
    /// <summary>
    /// Raised once the application has finished starting.
    /// </summary>
    public interface IApplicationReady
    {
        event EventHandler<EventArgs> ApplicationIsReady;
    }

    public interface IRestarter
    {
        void ShutdownAndRestartApplication(StartupEventArgs startupEventArgs);
    }

    public interface IProductInformation
    {
        string ApplicationName { get; }

        string SubTitle { get; }

        string Version { get; }

        string CopyrightInformation { get; }
    }

    /// <summary>
    /// A stage (a window-filling panel) that can be shown and closed.
    /// </summary>
    public interface IStage
    {
        string Name { get; }

        void Show();

        void Close();
    }

    /// <summary>
    /// An item of the shell's right header.
    /// </summary>
    public interface IRightHeaderItem
    {
    }

    /// <summary>
    /// An item of the shell's left header.
    /// </summary>
    public interface ILeftHeaderItem
    {
    }
}
