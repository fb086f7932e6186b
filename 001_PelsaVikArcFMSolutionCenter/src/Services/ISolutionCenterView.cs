/*
 * Exposes the host's panes, plugin cards, settings and two bounded navigation stacks of deep
 * links, together with the calls that move between them. Callers await Initialized before
 * navigating, as the deep link module does.
 */
using System.ComponentModel;
using Caliburn.Micro;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Contracts.Messaging;
using PelsaVik.ArcFMSolutionCenter.ViewModels;

namespace PelsaVik.ArcFMSolutionCenter.Services
{
    /// <summary>
    /// The main pane host as the header items, settings and start-up code see it.
    /// </summary>
    public interface ISolutionCenterView : INotifyPropertyChanged
    {
        ISolutionCenterPaneViewModel ActiveItem { get; }

        IEnumerable<ISolutionCenterPaneViewModel> Items { get; }

        BindableCollection<PluginCardViewModel> Plugins { get; }

        BindableCollection<ISettingsViewModel> Settings { get; }

        ObservableStack<DeepLinkArgs> BackStack { get; }

        ObservableStack<DeepLinkArgs> ForwardStack { get; }

        /// <summary>
        /// ActiveDeepLink is what ActiveScreenLinkProvider turns into a link string.
        /// </summary>
        DeepLinkArgs ActiveDeepLink { get; }

        Task Initialized { get; }

        Task Back(bool navigate = true);

        Task Forward(bool navigate = true);

        Task ShowPaneSelection(bool addNavigation = true);

        Task PluginSelected(PluginCardViewModel plugin);

        Task RefreshActiveItem();

        Task TenantChanged(SelectedTenantChanged message);
    }
}
