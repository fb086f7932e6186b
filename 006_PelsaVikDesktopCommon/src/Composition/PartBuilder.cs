/*
 * Builds named, orderable parts in code rather than through attributes: a name and a value
 * factory, plus fluent BeforePart and AfterPart calls that collect ordering constraints. ToPart
 * wraps the factory in a Lazy whose metadata is the builder itself. PartPathBuilder adds path
 * segments so parts can also be grouped through ToPathPart.
 */
using PelsaVik.Desktop.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVik.Desktop.Common.Composition;

public class PartBuilder<T> : IOrderable, INamed, IPartBuilder<T> where T : class {
	private readonly List<string> _before = new();
	private readonly List<string> _after = new();

	public PartBuilder(string name, Func<T> valueFactory) {
		Name = name ?? throw new ArgumentNullException(nameof(name));
		ValueFactory = valueFactory ?? throw new ArgumentNullException(nameof(valueFactory));
	}

	/// <summary>
	/// The value is captured in a closure, so each Lazy built from this builder returns the same
	/// instance.
	/// </summary>
	public PartBuilder(string name, T value) : this(name, () => value) {
	}

	public IPartBuilder<T> BeforePart(string name) {
		_before.Add(name);
		return this;
	}

	public IPartBuilder<T> AfterPart(string name) {
		_after.Add(name);
		return this;
	}

	/// <summary>
	/// The metadata is the live builder, so names added after ToPart still appear in its Before and
	/// After lists.
	/// </summary>
	public Lazy<T, IOrderable> ToPart() => new(ValueFactory, this);

	public IEnumerable<string> Before => _before;

	public IEnumerable<string> After => _after;

	public string Name { get; private set; }
	protected Func<T> ValueFactory { get; private set; }
}

public class PartPathBuilder<T> : PartBuilder<T>, IPath where T : class {
	private readonly List<string> _pathParts;

	public PartPathBuilder(string name, Func<T> valueFactory, params string[] pathParts) :
		base(name, valueFactory) {
		_pathParts = new List<string>(pathParts);
	}

	public PartPathBuilder(string name, T value, params string[] pathParts) :
		base(name, value) {
		_pathParts = new List<string>(pathParts);
	}

	/// <summary>
	/// Segments are trimmed and joined with "/", e.g. " Tools " and "Export" give "Tools/Export".
	/// </summary>
	public string Path => String.Join("/", _pathParts.Select(s => s.Trim()));

	public Lazy<T, IPath> ToPathPart() => new(ValueFactory, this);
}
