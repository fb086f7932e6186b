/*
 * Class-level export attribute exporting as IPath with a Path metadata value; it rejects only null
 * or empty input, not whitespace, and does not trim. GetPath returns an empty string when the
 * attribute is absent.
 */
using System;
using System.ComponentModel.Composition;
using PelsaVik.Desktop.Common.Interfaces;

namespace PelsaVik.Desktop.Common.Composition;

[AttributeUsage(AttributeTargets.Class)]
[MetadataAttribute]
public class PathAttribute : ExportAttribute {
	public PathAttribute(string path) : base(typeof(IPath)) {
		if (string.IsNullOrEmpty(path)) {
			throw new ArgumentException("Argument is null or empty", nameof(path));
		}

		Path = path;
	}

	public string Path { get; private set; }

	public static string GetPath(Type t) =>
		Attribute.GetCustomAttribute(t, typeof(PathAttribute)) is PathAttribute pathAttribute
			? pathAttribute.Path
			: string.Empty;
}
