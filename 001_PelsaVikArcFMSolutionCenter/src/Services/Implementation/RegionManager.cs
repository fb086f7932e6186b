/*
 * Non-shared MEF export of the region manager: each import gets a new instance. It is built from
 * every lazily loaded export that carries region metadata, and RegionManagerBase supplies all of
 * its behaviour.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Services;
using PelsaVik.Desktop.Common.Services.Implementation;

namespace PelsaVik.ArcFMSolutionCenter.Services.Implementation;

[Export(typeof(IRegionManager))]
[PartCreationPolicy(CreationPolicy.NonShared)]
internal sealed class RegionManager : RegionManagerBase
{
    [ImportingConstructor]
    public RegionManager([ImportMany] IEnumerable<Lazy<object, IRegionMetadata>> regions)
        : base(regions)
    {
    }
}
