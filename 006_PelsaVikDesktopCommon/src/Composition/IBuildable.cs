namespace PelsaVik.Desktop.Common.Composition;

/// <summary>
/// Builds the object a part stands for.
/// </summary>
public interface IBuildable<out T> {
	T Build();
}
