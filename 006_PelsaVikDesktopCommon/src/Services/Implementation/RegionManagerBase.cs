using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.WindowsPresentation.Controls;

namespace PelsaVik.Desktop.Common.Services.Implementation;

/// <summary>
/// The <see cref="RegionManagerBase"/> implementation of the <see cref="IRegionManager"/>.
/// </summary>
public abstract class RegionManagerBase : IRegionManager
{
    private readonly Dictionary<string, Lazy<object, IRegionMetadata>> _regions;

    /// <summary>
    /// Initializes a new instance of the <see cref="RegionManagerBase"/> class based on the specified regions.
    /// </summary>
    /// <param name="regions">The collection of regions.</param>
    protected RegionManagerBase([ImportMany] IEnumerable<Lazy<object, IRegionMetadata>> regions)
    {
        // Two regions exported under the same metadata name make ToDictionary throw, so region
        // names must be unique.
        _regions = regions.ToDictionary(i => i.Metadata.Name);
    }

    public object GetRegion(string name)
    {
        return FindByName(name);
    }

    private object FindByName(string name)
    {
        // The name is trimmed before lookup but stored keys are not; a null name throws, an
        // unknown name returns null.
        return _regions.TryGetValue(name.Trim(), out var associatedView) ? associatedView.Value : null;
    }
}
