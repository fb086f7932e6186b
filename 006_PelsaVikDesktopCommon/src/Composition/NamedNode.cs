/*
 * Tree node with a name, an optional item and a growable child list; CompositionGrouper builds its
 * path tree from these, with folder nodes for segments and item-bearing leaves for parts.
 */
using PelsaVik.Desktop.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVik.Desktop.Common.Composition;

sealed class NamedNode<T> : INamedNode<T> where T : class {
	private readonly List<INamedNode<T>> _children;

	/// <summary>
	/// Folder nodes carry no item, so HasItem is false for them.
	/// </summary>
	public NamedNode(string name)
		: this(name, default!) {
	}

	public NamedNode(string name, T item)
		: this(name, item, new NamedNode<T>[0]) {
	}

	public NamedNode(string name, T? item, IEnumerable<INamedNode<T>> children) {
		Name = name;
		Item = item!;
		_children = new List<INamedNode<T>>(children);
	}

	public INamedNode<T>[] Childrenget => _children.ToArray();
	public INamedNode<T>[] Children => _children.ToArray();

	public void AddItem(T item) {
		Item = item;
	}

	public void AddChild(INamedNode<T> child) {
		_children.Add(child);
	}

	public bool HasItem => Item is not null;

	public bool TryGetChild(string name, out INamedNode<T> child) {
		// Linear scan that matches names ignoring case and returns the first match when several
		// children share a name.
		var c = _children.FirstOrDefault(c => c.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));

		if (c != null) {
			child = c;
			return true;
		}

		child = null!;
		return false;
	}

	public T Item { get; private set; }

	public string Name { get; private set; }
}
