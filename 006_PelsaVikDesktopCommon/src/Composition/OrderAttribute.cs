/*
 * Repeatable class-level export attribute exporting as IOrderable, with one After and one Before
 * name each.
 */
using PelsaVik.Desktop.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace PelsaVik.Desktop.Common.Composition;

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
[MetadataAttribute]
public class OrderAttribute : ExportAttribute {
	public OrderAttribute(string after = "", string before = "")
		: base(typeof(IOrderable)) {
		// Null stays empty and surrounding whitespace is trimmed, so whitespace-only input becomes
		// empty.
		After = string.IsNullOrEmpty(after) ? string.Empty : after.Trim();
		Before = string.IsNullOrEmpty(before) ? string.Empty : before.Trim();
	}

	public string Before { get; set; }
	public string After { get; set; }

	/// <summary>
	/// Collects every OrderAttribute on the type and yields the non-blank Before names, one per
	/// attribute.
	/// </summary>
	public static IEnumerable<string> GetBefore(Type t) =>
		((OrderAttribute[])Attribute.GetCustomAttributes(t, typeof(OrderAttribute)))
		.Where(attribute => !String.IsNullOrWhiteSpace(attribute.Before))
		.Select(attribute => attribute.Before);

	public static IEnumerable<string> GetAfter(Type t) =>
		((OrderAttribute[])Attribute.GetCustomAttributes(t, typeof(OrderAttribute)))
		.Where(attribute => !String.IsNullOrWhiteSpace(attribute.After))
		.Select(attribute => attribute.After);
}
