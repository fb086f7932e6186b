using System.ComponentModel;

namespace PelsaVik.Desktop.Common.Interfaces
{
    /// <summary>
    /// Metadata of a part with a [Name].
    /// </summary>
    public interface INamed
    {
        string Name { get; }
    }

    /// <summary>
    /// Metadata of a part with a [Name] and any number of [Order] constraints; a part without
    /// [Order] has none.
    /// </summary>
    public interface IOrderable : INamed
    {
        [DefaultValue(new string[0])]
        IEnumerable<string> Before { get; }

        [DefaultValue(new string[0])]
        IEnumerable<string> After { get; }
    }

    /// <summary>
    /// Metadata of a part with a [Name], its [Order] constraints and a [Path] of '/'-separated segments.
    /// </summary>
    public interface IPath : IOrderable
    {
        string Path { get; }
    }

    /// <summary>
    /// A node of the tree CompositionGrouper builds from paths.
    /// </summary>
    public interface INamedNode<T> where T : class
    {
        string Name { get; }

        T Item { get; }

        bool HasItem { get; }

        INamedNode<T>[] Children { get; }

        void AddItem(T item);

        void AddChild(INamedNode<T> child);

        bool TryGetChild(string name, out INamedNode<T> child);
    }
}
