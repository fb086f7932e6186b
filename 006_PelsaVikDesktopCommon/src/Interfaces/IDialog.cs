namespace PelsaVik.Desktop.Common.Interfaces
{
    /// <summary>
    /// A dialog shown by the dialog service until it raises Closed.
    /// </summary>
    public interface IDialog
    {
        bool Canceled { get; }

        bool IsClosed { get; set; }

        event EventHandler Closed;
    }

    public interface IClosable
    {
        event EventHandler Closed;
    }
}
