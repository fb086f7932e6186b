/*
 * Gathers every exported ILeftHeaderItem, each carrying IOrderable metadata, into a builder, and
 * exposes the items as a bindable collection for the "LeftHeader" region.
 */
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels;

[RegionViewModel("LeftHeader")]
[PartCreationPolicy(CreationPolicy.Shared)]
public class LeftHeaderViewModel
{
    private readonly BindableCollectionBuilder<ILeftHeaderItem, IOrderable> _builder;

    [ImportingConstructor]
    public LeftHeaderViewModel([ImportMany] IEnumerable<Lazy<ILeftHeaderItem, IOrderable>> items)
    {
        // The Lazy imports are passed straight to the builder rather than being resolved here.
        _builder = items.ToBuilder();
    }

    /// <summary>
    /// ToCollection runs on each read of Items instead of being cached here.
    /// </summary>
    public Caliburn.Micro.BindableCollection<ILeftHeaderItem> Items => _builder.ToCollection();
}
