/*
 * Wraps a sequence of lazily created, orderable parts so that ToCollection returns one bindable
 * collection of their values, sorted by their before/after constraints. The sort and every Value
 * access run only on the first ToCollection call; later calls return that same collection
 * instance.
 */
using Caliburn.Micro;
using PelsaVik.Desktop.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PelsaVik.Desktop.Common.Composition;

public static class BindableCollectionBuilder {
	public static BindableCollectionBuilder<T, TMetadata> Create<T, TMetadata>(IEnumerable<Lazy<T, TMetadata>> items)
		where T : class where TMetadata : IOrderable =>
		new(items);

	public static BindableCollectionBuilder<T, TMetadata> ToBuilder<T, TMetadata>(this IEnumerable<Lazy<T, TMetadata>> items)
		where T : class where TMetadata : IOrderable =>
		new(items);
}

public class BindableCollectionBuilder<T, TMetadata> where T : class where TMetadata : IOrderable {
	private readonly Lazy<BindableCollection<T>> _lazyCollection;

	public BindableCollectionBuilder(IEnumerable<Lazy<T, TMetadata>> items) =>
		_lazyCollection = new Lazy<BindableCollection<T>>(
			() => new BindableCollection<T>(items.Order().Select(i => i.Value)));

	public BindableCollection<T> ToCollection() =>
		_lazyCollection.Value;
}
