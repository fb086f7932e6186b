/*
 * Class-level export attribute that exports the class as INamed and supplies a trimmed, non-blank
 * Name as metadata; GetName reads that name back from a type, giving an empty string when absent.
 */
using System;
using System.ComponentModel.Composition;
using PelsaVik.Desktop.Common.Interfaces;

namespace PelsaVik.Desktop.Common.Composition;

[AttributeUsage(AttributeTargets.Class)]
[MetadataAttribute]
public class NameAttribute : ExportAttribute {
	public NameAttribute(string name) : base(typeof(INamed)) {
		if (string.IsNullOrWhiteSpace(name)) {
			throw new ArgumentException("Invalid name.");
		}

		Name = name.Trim();
	}

	public string Name { get; private set; }

	public static string GetName(Type t) =>
		Attribute.GetCustomAttribute(t, typeof(NameAttribute)) is NameAttribute nameAttribute
			? nameAttribute.Name
			: string.Empty;
}
