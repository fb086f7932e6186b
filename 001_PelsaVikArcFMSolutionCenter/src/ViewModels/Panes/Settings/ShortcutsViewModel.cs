using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.PluginManagement;
using PelsaVik.ArcFMSolutionCenter.ViewModels.Panes;
using PelsaVik.Client.Auth.Contracts;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.ViewModels;
using PelsaVik.Services.Common.SDK;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Extentions;
using PelsaVik.ArcFMSolutionCenter.Services.Implementation;
using PelsaVik.ArcFMSolutionCenter.Services;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Settings;

/// <summary>
/// The Shortcuts View Model class. 
/// </summary>
[Export(typeof(ISettingsViewModel))]
[Name(nameof(ShortcutsViewModel))]
[Order]
public class ShortcutsViewModel : Screen, ISettingsViewModel, IHaveDeepLinkName
{
    private readonly Lazy<ISolutionCenterView> _solutionCenterView;
    private readonly ArcFmServices _arcFm;
    private readonly INotificationService _notificationService;
    private readonly IUserInfoProvider _userInfoProvider;
    private readonly PluginManagement.IPluginManager _pluginMgr;
    private readonly IEventAggregator _eventAggregator;

    /// <summary>
    /// Gets the DeepLinkName.
    /// </summary>
    public string DeepLinkName { get; } = "Shortcuts";

    /// <summary>
    /// Gets the list of plugins available.
    /// </summary>
    public BindableCollection<PluginSettingViewModel> Plugins { get; set; } = new();

    /// <summary>
    /// Gets the Category string resource.
    /// </summary>
    public string Category { get; } = "Shortcuts";

    /// <summary>
    /// Gets a value indicating whether this instance is visible.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is visible; otherwise, <c>false</c>.
    /// </value>
    public bool IsVisible { get; } = true;

    /// <summary>
    /// Initializes a new instance of the <see cref="ShortcutsViewModel"/> class.
    /// </summary>
    /// <param name="solutionCenterView">The solutionCenterViewModel.</param>
    /// <param name="arcFm">The arcFm.</param>
    /// <param name="notificationService">The notificationService.</param>
    /// <param name="userInfoProvider">The userInfoProvider.</param>
    /// <param name="plugins">The plugins.</param>
    /// <param name="eventAggregator">The event aggregator.</param>
    [ImportingConstructor]
    public ShortcutsViewModel(Lazy<ISolutionCenterView> solutionCenterView, ArcFmServices arcFm, INotificationService notificationService, IUserInfoProvider userInfoProvider, PluginManagement.IPluginManager plugins, IEventAggregator eventAggregator)
    {
        _solutionCenterView = solutionCenterView;
        _arcFm = arcFm;
        _notificationService = notificationService;
        _userInfoProvider = userInfoProvider;
        _pluginMgr = plugins;
        _eventAggregator = eventAggregator;
        _eventAggregator.SubscribeOnPublishedThread(this);
        Header = new TextHeaderViewModel(Properties.Resources.Settings_Shortcuts);

        // InitializeAsync starts without being awaited. NotifyTask captures any exception instead
        // of letting it escape the constructor.
        Nito.Mvvm.NotifyTask.Create(InitializeAsync);
    }

    /// <summary>
    /// Gets the header model.
    /// </summary>
    public TextHeaderViewModel Header   { get; }

    /// <summary>
    /// called to initialize this class.
    /// </summary>
    /// <returns>Task.</returns>
    public async Task InitializeAsync()
    {
        // Waits for the solution center view, so its Plugins list is populated before FindPlugin
        // searches it. After ConfigureAwait(false), the rest of the method may run off the UI
        // thread.
        await _solutionCenterView.Value.Initialized.ConfigureAwait(false);
        // Shortcut bindings are read from storage scoped to the current user's tenant.
        var shortcutKeyBindings = await _arcFm.KvStorageOperations(_userInfoProvider.User.TenantId, _notificationService).GetShortcutKeyBindingsAsync().ConfigureAwait(false);

         // Clearing first means a repeated call rebuilds the list rather than appending
         // duplicates.
         Plugins.Clear();
         foreach (var p in _pluginMgr.AvailablePlugins)
        {
            // A row is added only when the package has an installed version and a loaded plugin
            // card belongs to it. Installed packages without a card are skipped without notice.
            if (_pluginMgr.GetInstalledPackageVersion(p.Id) != null)
            {
                var plugin = FindPlugin(p.Id, out _);
                if (plugin != null)
                {
                    Plugins.Add(new PluginSettingViewModel(p, shortcutKeyBindings, _pluginMgr, _eventAggregator, plugin));
                }
            }
        }

        // Sorting happens once, after all rows are added, rather than on each insert.
        Plugins.Sort();
    }

    /// <summary>
    /// Finds the plugin.
    /// </summary>
    /// <param name="packageId">The package identifier.</param>
    /// <param name="pluginFileName">Name of the plugin file.</param>
    /// <returns>IPlugin.</returns>
    private PluginCardViewModel FindPlugin(string packageId, out string? pluginFileName)
    {
        PluginCardViewModel plugin = null;
        pluginFileName = null;
        // The first card whose plugin type belongs to the package wins. If none match, both the
        // card and the file name stay null.
        foreach (var p in _solutionCenterView.Value.Plugins)
        {
            var pluginType = p.Plugin.GetType();
            // this is ugly but we need to ensure the consumer hasn't installed a copy of our shipped plugin to their plugin directory
            if (pluginType.IsFromPlugin(_pluginMgr,packageId))
            {
                plugin = p;
                // Only the assembly's file name is kept, not its directory.
                pluginFileName = Path.GetFileName(pluginType.Assembly.Location);
                break;
            }
        }

        return plugin;
    }
}
