namespace PelsaVik.Desktop.Common.Composition;

/// <summary>
/// Metadata of a [RegionViewModel].
/// </summary>
public interface IRegionMetadata {
	string Name { get; }
}
