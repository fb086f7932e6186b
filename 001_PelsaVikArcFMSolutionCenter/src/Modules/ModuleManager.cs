using System.ComponentModel.Composition;
using PelsaVik.Client.Common;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Services;
using PelsaVik.Desktop.Common.Services.Implementation;

namespace PelsaVik.ArcFMSolutionCenter.Modules;

/// <summary>
/// Runs every exported module of the host, in their composition order.
/// </summary>
[Export(typeof(IModuleManager))]
public class ModuleManager : ModuleManagerBase
{
    [ImportingConstructor]
    public ModuleManager([ImportMany] IEnumerable<Lazy<IModule, IOrderable>> modules) : base(modules)
    {
    }
}
