/*
 * Builds the list of shared assembly names from a fixed set of contract and library assemblies
 * plus any the caller passes. A HashSet removes duplicates, so an assembly that is reached twice
 * appears only once. The names are then sorted by simple name, which gives the same order on each
 * call.
 */
using System.Collections.Immutable;
using System.Reflection;
using PelsaVik.Client.Auth;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common;
using PelsaVik.Desktop.Common.Extensions;
using PelsaVik.Desktop.Common.Services;
using PelsaVik.Desktop.JsonEditor.Services;
using PelsaVik.FeatureFlags.Contracts;
using Akavache;
using Caliburn.Micro;

namespace PelsaVik.ArcFMSolutionCenter.Contracts;

public static class SharedTypesProvider
{
    public static IEnumerable<AssemblyName> SharedAssemblyNames(params Assembly[] others)
    {
        // Caliburn.Micro is reached through both IEventAggregator and INavigationService; if they
        // share an assembly, the set keeps one entry.
        var sharedAssemblies = new HashSet<Assembly>
        {
            typeof(ISolutionCenterPaneViewModel).Assembly, // PelsaVik.ArcFMSolutionCenter.Contracts
            typeof(IUserInfoProvider).Assembly, // PelsaVik.Client.Auth.Contracts
            typeof(IFeatureFlagRepository).Assembly, // PelsaVik.FeatureFlags.Contracts
            typeof(INotificationService).Assembly, // PelsaVik.Client.Common
            typeof(IEventAggregator).Assembly, // Caliburn.Micro
            typeof(IBlobCache).Assembly, // Akavache
            typeof(IDialogService).Assembly, // PelsaVik.Desktop.Common
            typeof(IAuthManager).Assembly, // PelsaVik.Client.Auth
            typeof(IWebViewVisibilityManager).Assembly, // PelsaVik.Desktop.JsonEditor
            typeof(INavigationService).Assembly, // Caliburn.Micro
            typeof(ImmutableList).Assembly, // System.Collections.Immutable
        };

        // A caller assembly that is already in the fixed set adds nothing, because the set keeps
        // unique items.
        sharedAssemblies.AddRange(others);

        // The final OrderBy on simple name decides the output order; for example, a name starting
        // with A precedes one starting with C.
        return sharedAssemblies
            .OrderBy(s => s.FullName)
            .ToHashSet() // make sure there are no duplicates - The `.OrderBy(s => s.FullName)` is so this result set will be deterministic
            .Select(a => a.GetName())
            .OrderBy(s => s.Name)
            .ToList();
    }
}
