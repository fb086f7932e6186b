/*
 * Class-level export attribute that exports the class under contract type object with a trimmed,
 * non-blank Name as metadata; GetName reads that name from a type, or returns an empty string when
 * the attribute is missing.
 */
using System;
using System.ComponentModel.Composition;

namespace PelsaVik.Desktop.Common.Composition;

[AttributeUsage(AttributeTargets.Class)]
[MetadataAttribute]
public class RegionViewModelAttribute : ExportAttribute {
	public RegionViewModelAttribute(string name) : base(typeof(object)) {
		if (string.IsNullOrWhiteSpace(name)) {
			throw new ArgumentException("Invalid name.");
		}

		Name = name.Trim();
	}

	public string Name { get; private set; }

	public static string GetName(Type t) =>
		Attribute.GetCustomAttribute(t, typeof(RegionViewModelAttribute)) is RegionViewModelAttribute nameAttribute
			? nameAttribute.Name
			: string.Empty;
}
