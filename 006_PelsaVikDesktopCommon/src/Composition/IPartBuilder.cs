namespace PelsaVik.Desktop.Common.Composition;

/// <summary>
/// Orders a part registered in code relative to other parts by name.
/// </summary>
public interface IPartBuilder<T> where T : class {
	IPartBuilder<T> BeforePart(string name);

	IPartBuilder<T> AfterPart(string name);
}
