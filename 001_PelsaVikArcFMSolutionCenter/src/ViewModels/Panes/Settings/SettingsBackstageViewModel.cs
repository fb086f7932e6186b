/*
 * Builds the Settings backstage pane by collecting settings view models from composition imports
 * and from the solution center view, ordering them by their Order attributes and grouping them
 * into one category view model per Category. The resulting categories live in the conductor's
 * Items, which deep link handling later searches. A deep link whose plugin name is "Settings"
 * activates the category that holds the requested page and then forwards the message to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Services;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.DeepLinking;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.ViewModels;
using NameAttribute = PelsaVik.Desktop.Common.Composition.NameAttribute;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Settings;

/// <summary>
/// The View model for the Settings Backstage pane.
/// </summary>
[Export(typeof(ISolutionCenterPaneViewModel))]
[Name(nameof(SettingsBackstageViewModel))]
[Order]
public class SettingsBackstageViewModel : ConductorWithActivated<SettingCategoryViewModel>, ISolutionCenterPaneViewModel, IHaveDeepLinkName, IProvidePluginIcon, IHandle<DeepLinkProcessed<DeepLinkArgs>>
{
    /// <summary>
    /// Status Settings DeepllinkName
    /// </summary>
    internal const string SettingsDeepLinkName = "Settings";
    private readonly Lazy<ISolutionCenterView> _solutionCenterView;
    /// <summary>
    /// Resolved only on first activation, so constructing this pane does not create the settings
    /// view models.
    /// </summary>
    private readonly IEnumerable<Lazy<ISettingsViewModel>> _settingsViewModels;

    /// <summary>
    /// To check the double activation issue.
    /// </summary>
    private int _activating;

    /// <summary>
    /// Gets the Name of the pane
    /// </summary>
    public string Name { get; protected set; }

    /// <summary>
    /// Gets the string to display as the header in the UI.
    /// </summary>
    public override string DisplayName
    {
        get => _displayName;
        set => Set(ref _displayName, value);
    }

    /// <summary>
    /// Starts empty rather than null so bindings to DisplayName show nothing until it is set.
    /// </summary>
    private string _displayName = string.Empty;

    /// <summary>
    /// Gets the header model.
    /// </summary>
    public TextHeaderViewModel Header { get; } = new(Properties.Resources.Settings_Application_Label);

    /// <summary>
    /// Initializes a new instance of the <see cref="SettingsBackstageViewModel"/> class.
    /// </summary>
    /// <param name="solutionCenterView"></param>
    /// <param name="settingsViewModels">Settings view models</param>
    /// <param name="eventAggregator"></param>
    /// <param name="plugins"></param>
    [ImportingConstructor]
    public SettingsBackstageViewModel(Lazy<ISolutionCenterView> solutionCenterView, [ImportMany] IEnumerable<Lazy<ISettingsViewModel>> settingsViewModels, IEventAggregator eventAggregator, PluginManagement.IPluginManager plugins)
    {
        _solutionCenterView = solutionCenterView;
        _settingsViewModels = settingsViewModels;
        // Subscribing here is what routes DeepLinkProcessed messages to HandleAsync, on the
        // publisher's thread.
        eventAggregator.SubscribeOnPublishedThread(this);

    }

    /// <inheritdoc />
    protected override async void OnActivated()
    {
        // Only the first activation swaps the flag from 0 to 1 and fills Items; the flag is never
        // reset, so later activations leave Items unchanged.
        if (Interlocked.CompareExchange(ref _activating, 1, 0) == 0)
        {
            AddAndSort(_settingsViewModels.Select(x => x.Value).ToList());
            // Settings from the solution center view are grouped in their own call, so a category
            // present in both sources gets a separate entry per call.
            AddAndSort(_solutionCenterView.Value.Settings);
        }
    }

    private void AddAndSort(IEnumerable<ISettingsViewModel> items)
    {
        // Each item is wrapped with ordering metadata read from its type. Grouping follows the
        // sorted order, so categories appear in the order their first member sorts.
        var newlist = CompositionOrderer.Order(items.Select(s => new Lazy<ISettingsViewModel, IOrderable>(() => s, GetAttribute(s.GetType()))))
                                        .Select(s => s.Value)
                                        .GroupBy(s => s.Category);

        Items.AddRange(newlist.Select(p => new SettingCategoryViewModel(p.Key, p)));
        return;

        IOrderable GetAttribute(Type t)
        {
            // A type without OrderAttribute still gets non-null Before and After sequences, each
            // holding one empty string.
            var att = Attribute.GetCustomAttribute(t, typeof(OrderAttribute)) as OrderAttribute;
            return new Orderable
            {
                Name   = t.Name,
                After  = new[] { att?.After ?? string.Empty },
                Before = new[] { att?.Before ?? string.Empty }
            };
        }
    }

    /// <inheritdoc />
    public bool IsVisible { get; set; }

    /// <inheritdoc />
    public string DeepLinkName => SettingsDeepLinkName;

    /// <inheritdoc />
    public async Task HandleAsync(DeepLinkProcessed<DeepLinkArgs> message, CancellationToken cancellation)
    {
        if (message.DeepLinkArgs.PluginName != DeepLinkName)
        {
            return;
        }

        // Without a settingsPage parameter the pane is only matched by name and no tab is chosen.
        if (message.DeepLinkArgs.ExtraParameters != null && message.DeepLinkArgs.ExtraParameters.ContainsKey("settingsPage"))
        {
            // Picks the first category with any child whose DeepLinkName equals the parameter; for
            // example "Shortcuts" matches ShortcutsViewModel, whose Category is also "Shortcuts".
            var deepLinkedTab = Items.FirstOrDefault(i => i.Items.Any(d => d.DeepLinkName == message.DeepLinkArgs.ExtraParameters["settingsPage"].ToString()));
            if (deepLinkedTab != null)
            {
                // The tab is activated before the message is forwarded, so it is already the
                // active item when it handles the link.
                await ActivateItemAsync(deepLinkedTab, cancellation);
                await deepLinkedTab.HandleAsync(message);
            }
        }
    }

    /// <summary>
    /// Gets the plugin icon.
    /// </summary>
    public object PluginIcon => System.Windows.Application.Current.Resources["Settings_White"];

    private sealed class Orderable : INamed, IOrderable
    {
        public string Name { get; set; }

        public IEnumerable<string> Before { get; set; }

        public IEnumerable<string> After { get; set; }
    }
}
