using System.ComponentModel.Composition;
using Caliburn.Micro;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Services;
using PelsaVik.ArcFMSolutionCenter.ViewModels;
using PelsaVik.ArcFMSolutionCenter.ViewModels.Header;
using PelsaVik.Client.Common;
using PelsaVik.Client.DeepLinking;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.DeepLinking;

namespace PelsaVik.ArcFMSolutionCenter.Modules;

/// <summary>
/// Takes the app to where a deep link points: its tenant, its pane (by deep link name, else by
/// pane name; "Home" is the pane selection) and its search term. It handles the start-up link
/// once the shell is loaded, links handed over by a second launch, and ReprocessDeepLink.
/// </summary>
[Export]
[Export(typeof(IModule))]
[Name("DeepLinkProcessor")]
[Order("", "")]
public class DeepLinkProcessorModule : DeepLinkProcessorModuleBase<DeepLinkArgs>, IHandle<ReprocessDeepLink<DeepLinkArgs>>
{
    private readonly IEventAggregator _eventAggregator;
    private readonly Lazy<ITenantSwitcher> _tenantSwitcher;
    private readonly Lazy<ISolutionCenterView> _solutionCenterView;
    private readonly Lazy<SearchViewModel> _search;

    [ImportingConstructor]
    public DeepLinkProcessorModule(IDeepLinkProvider<DeepLinkArgs> deepLinkProvider, IEventAggregator eventAggregator,
        Lazy<ITenantSwitcher> tenantSwitcher, Lazy<ISolutionCenterView> solutionCenterView, Lazy<SearchViewModel> search)
        : base(deepLinkProvider, eventAggregator)
    {
        _eventAggregator = eventAggregator;
        _tenantSwitcher = tenantSwitcher;
        _solutionCenterView = solutionCenterView;
        _search = search;
        eventAggregator.SubscribeOnPublishedThread(this);
    }

    protected override Task PerformDeepLinkAction(bool onShellLoaded) => Navigate(DeepLinkProvider.DeepLinkArgs);

    public async Task HandleAsync(ReprocessDeepLink<DeepLinkArgs> message, CancellationToken cancellationToken)
    {
        await Navigate(message.DeepLinkArgs);
        await _eventAggregator.PublishOnUIThreadAsync(new DeepLinkProcessed<DeepLinkArgs>(message.DeepLinkArgs), cancellationToken);
    }

    /// <summary>
    /// The card whose deep link name, else whose name, is the given plugin name.
    /// </summary>
    internal static PluginCardViewModel FindCard(IEnumerable<PluginCardViewModel> plugins, string pluginName) =>
        plugins.FirstOrDefault(p => (p.Plugin as IHaveDeepLinkName)?.DeepLinkName == pluginName)
        ?? plugins.FirstOrDefault(p => p.AppName == pluginName);

    private Task Navigate(DeepLinkArgs deepLinkArgs) => Execute.OnUIThreadAsync(async () =>
    {
        var view = _solutionCenterView.Value;
        await view.Initialized;

        if (!string.IsNullOrWhiteSpace(deepLinkArgs.RequestedTenantId))
        {
            await _tenantSwitcher.Value.SelectTenant(deepLinkArgs.RequestedTenantId);
        }

        if (deepLinkArgs.PluginName == SolutionCenterViewModel.HomePluginName)
        {
            await view.ShowPaneSelection();
        }
        else if (!string.IsNullOrWhiteSpace(deepLinkArgs.PluginName))
        {
            var plugin = FindCard(view.Plugins, deepLinkArgs.PluginName);
            if (plugin != null)
            {
                await view.PluginSelected(plugin);
            }
        }

        if (!string.IsNullOrWhiteSpace(deepLinkArgs.SearchTerm))
        {
            _search.Value.SearchText = deepLinkArgs.SearchTerm;
            _search.Value.PerformSearch();
        }
    });
}
