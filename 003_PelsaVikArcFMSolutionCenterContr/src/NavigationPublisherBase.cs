/*
 * Publishes ActiveItemChanged messages on the UI thread through Caliburn.Micro's event aggregator.
 * It suppresses them while the provider reports navigation or while its own Navigating or
 * TenantSwitching flag is set.
 */
using Caliburn.Micro;
using PelsaVik.ArcFMSolutionCenter.Contracts.Messaging;

namespace PelsaVik.ArcFMSolutionCenter.Contracts;

public class NavigationPublisherBase
{
    private readonly IEventAggregator _eventAggregator;
    private readonly INavigationInfoProvider _navigationInfoProvider;

    public NavigationPublisherBase(INavigationInfoProvider navigationInfoProvider, IEventAggregator eventAggregator)
    {
        _navigationInfoProvider = navigationInfoProvider;
        _eventAggregator = eventAggregator;
    }

    public bool Navigating { get; set; }

    public bool TenantSwitching { get; set; }

    public void PublishActiveItemChanged(DeepLinkArgs deepLinkArgs)
    {
        // All three must be false. For example, TenantSwitching set to true drops the message
        // rather than delaying it.
        if (!_navigationInfoProvider.NavigationInfo.Navigating &&
            !Navigating &&
            !TenantSwitching)
        {
            _eventAggregator.PublishOnUIThreadAsync(new ActiveItemChanged(deepLinkArgs));
        }
    }
}
