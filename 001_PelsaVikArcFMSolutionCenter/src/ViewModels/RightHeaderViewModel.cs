/*
 * Imports every right-header item lazily, each with its ordering metadata, and exposes them as a
 * bindable collection. The shared creation policy gives one instance per container.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PelsaVik.Desktop.Common.Interfaces;
using Caliburn.Micro;
using PelsaVik.Desktop.Common.Composition;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels
{
    [RegionViewModel("RightHeader")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RightHeaderViewModel
    {
        private readonly BindableCollectionBuilder<IRightHeaderItem, IOrderable> _builder;

        [ImportingConstructor]
        public RightHeaderViewModel([ImportMany] IEnumerable<Lazy<IRightHeaderItem, IOrderable>> items)
        {
            _builder = items.ToBuilder();
        }

        /// <summary>
        /// Calls ToCollection on every read; this class caches nothing.
        /// </summary>
        public BindableCollection<IRightHeaderItem> Items => _builder.ToCollection();
    }
}
