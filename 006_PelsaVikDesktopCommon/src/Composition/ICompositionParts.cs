namespace PelsaVik.Desktop.Common.Composition
{
    /// <summary>
    /// Builds the object a part stands for.
    /// </summary>
    public interface IBuildable<out T>
    {
        T Build();
    }

    /// <summary>
    /// Orders a part registered in code relative to other parts by name.
    /// </summary>
    public interface IPartBuilder<T> where T : class
    {
        IPartBuilder<T> BeforePart(string name);

        IPartBuilder<T> AfterPart(string name);
    }

    /// <summary>
    /// Metadata of a [RegionViewModel].
    /// </summary>
    public interface IRegionMetadata
    {
        string Name { get; }
    }
}
