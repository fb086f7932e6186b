/*
 * Orders lazy parts or export factories so that each comes after the parts it must follow. Each
 * input is wrapped in a DependentItem keyed by its metadata Name, the After and Before name lists
 * become edges through a name lookup, and a depth-first topological sort emits every item after
 * its prerequisites. Names that match no input are ignored.
 */
using PelsaVik.Desktop.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace PelsaVik.Desktop.Common.Composition;

public static class CompositionOrderer {
	public static IList<Lazy<T, TMetadata>> Order<T, TMetadata>(this IEnumerable<Lazy<T, TMetadata>> items) where T : class where TMetadata : IOrderable {
		var dependentItems = items.Select(i => new DependentItem<Lazy<T, TMetadata>, TMetadata>(i, i.Metadata)).ToArray();
		// ToDictionary uses the default case-sensitive comparer, so two inputs with the exact same
		// Name throw ArgumentException here, and After/Before names must match case exactly.
		var lookup = dependentItems.ToDictionary(i => i.Name, i => i);

		foreach (var item in dependentItems) {
			// Every edge must exist before sorting starts, because a Before entry adds an edge
			// onto a different item.
			item.AddDependencies(lookup);
		}

		// Example: inputs A, B where A is After B; visiting A first visits B, so B is added, then
		// A, giving B, A.
		var orderedList = TopologicalSort(dependentItems, i => lookup[i.Name].Dependents());

		return orderedList.Select(d => d.Item).ToArray();
	}

	public static IList<ExportFactory<T, TMetadata>> Order<T, TMetadata>(this IEnumerable<ExportFactory<T, TMetadata>> items) where T : class where TMetadata : IOrderable {
		var dependentItems = items.Select(i => new DependentItem<ExportFactory<T, TMetadata>, TMetadata>(i, i.Metadata)).ToArray();
		var lookup = dependentItems.ToDictionary(i => i.Name, i => i);

		foreach (var item in dependentItems) {
			item.AddDependencies(lookup);
		}

		var orderedList = TopologicalSort(dependentItems, i => lookup[i.Name].Dependents());
		return orderedList.Select(d => d.Item).ToArray();
	}

	/// <summary>
	/// Both callers leave throwOnCycle false, so a cycle is broken by skipping the item already on
	/// the current path instead of failing.
	/// </summary>
	private static IList<T> TopologicalSort<T>(IEnumerable<T> source, Func<T, IEnumerable<T>> dependencies, bool throwOnCycle = false) {
		var sorted = new List<T>();
		var visited = new HashSet<T>();

		foreach (var item in source)
			Visit(item, visited, sorted, dependencies, throwOnCycle);

		return sorted;
	}

	private static void Visit<T>(T item, ISet<T> visited, ICollection<T> sorted, Func<T, IEnumerable<T>> dependencies, bool throwOnCycle) {
		if (visited.Contains(item)) {
			// A visited item not yet in sorted is still on the current path, which marks a cycle;
			// one already in sorted was finished earlier.
			if (!throwOnCycle || sorted.Contains(item)) {
				return;
			}

			throw new Exception("Cyclic dependency found");
		}

		visited.Add(item);
		foreach (var dependency in dependencies(item)) {
			Visit(dependency, visited, sorted, dependencies, throwOnCycle);
		}

		sorted.Add(item);
	}

	private class DependentItem<T, TMetadata> : IEquatable<DependentItem<T, TMetadata>> where T : class where TMetadata : IOrderable {
		/// <summary>
		/// Holds the items this one must follow; Dependents() hands them to the sort as the items
		/// visited first.
		/// </summary>
		private readonly HashSet<DependentItem<T, TMetadata>> _dependents = new();

		public DependentItem(T item, TMetadata metadata) {
			Item = item;
			Metadata = metadata;
		}

		public T Item { get; private set; }
		private TMetadata Metadata { get; set; }

		public string Name => Metadata.Name;

		public bool Equals(DependentItem<T, TMetadata>? other) =>
			Name.Equals(other!.Name, StringComparison.InvariantCultureIgnoreCase);

		private void AddAsDependency(DependentItem<T, TMetadata> item) =>
			_dependents.Add(item);

		public void AddDependencies(IReadOnlyDictionary<string, DependentItem<T, TMetadata>> lookup) {
			// A after B means that A depends on B
			var after = Metadata.After.Where(lookup.ContainsKey);
			foreach (var name in after) {
				_dependents.Add(lookup[name]);
			}

			// A before B means B depends on A
			var before = Metadata.Before.Where(lookup.ContainsKey);
			foreach (var name in before) {
				lookup[name].AddAsDependency(this);
			}
		}

		public DependentItem<T, TMetadata>[] Dependents() =>
			_dependents.ToArray();

		public override bool Equals(object? obj) {
			if (obj is not DependentItem<T, TMetadata> item) return false;

			return Equals(item);
		}

		public override int GetHashCode() => Name.GetHashCode();

		public override string ToString() => Name;
	}
}
