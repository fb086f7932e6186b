/*
 * Builds a tree of named nodes from lazy parts whose metadata carries a path. Each part's path
 * segments are walked from a top-level bucket down through child nodes, creating any node that is
 * missing, and the part itself is then added as a leaf named after its metadata Name under the
 * last segment. Root buckets sit in a dictionary with the default case-sensitive comparer, while
 * child lookup ignores case, so "Tools" and "tools" form separate roots but merge at deeper
 * levels.
 */
using PelsaVik.Desktop.Common.Extensions;
using PelsaVik.Desktop.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVik.Desktop.Common.Composition;

public static class CompositionGrouper {
	public static IList<INamedNode<Lazy<T, TMetadata>>> Group<T, TMetadata>(this IEnumerable<Lazy<T, TMetadata>> items)
		where T : class where TMetadata : IPath {
		var topLevelNodes = new Dictionary<string, INamedNode<Lazy<T, TMetadata>>>();

		foreach (var item in items) {
			var pathParts = item.Metadata.PathParts();
			INamedNode<Lazy<T, TMetadata>>? current = null;

			foreach (var part in pathParts) {
				current = GetOrCreateNode(part, current, topLevelNodes);
			}

			// When PathParts yields no segments, current stays null and the part is dropped
			// without being added anywhere.
			current?.AddChild(new NamedNode<Lazy<T, TMetadata>>(item.Metadata.Name, item));
		}

		return topLevelNodes.Values.ToArray();
	}

	/// <summary>
	/// A null current means the walk is at the first segment, so the lookup goes to the root
	/// dictionary instead of a parent's children.
	/// </summary>
	private static INamedNode<Lazy<T, TMetadata>> GetOrCreateNode<T, TMetadata>(string key, INamedNode<Lazy<T, TMetadata>>? current, IDictionary<string, INamedNode<Lazy<T, TMetadata>>> buckets)
		where T : class where TMetadata : IPath =>
		current != null
			? GetOrCreateChildNode(key, current)!
			: GetOrCreateBucket(key, buckets)!;

	private static INamedNode<Lazy<T, TMetadata>> GetOrCreateChildNode<T, TMetadata>(string key, INamedNode<Lazy<T, TMetadata>> current)
		where T : class where TMetadata : IPath {
		if (current.TryGetChild(key, out var child)) {
			return child;
		}

		child = new NamedNode<Lazy<T, TMetadata>>(key);
		current.AddChild(child);
		return child;
	}

	private static INamedNode<Lazy<T, TMetadata>> GetOrCreateBucket<T, TMetadata>(string key, IDictionary<string, INamedNode<Lazy<T, TMetadata>>> buckets)
		where T : class where TMetadata : IPath {
		if (buckets.TryGetValue(key, out var node)) {
			return node;
		}

		node = new NamedNode<Lazy<T, TMetadata>>(key);
		buckets.Add(key, node);
		return node;
	}
}
