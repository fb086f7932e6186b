/*
 * Supplies the categories of the About backstage: a product page and a list of third-party
 * licenses. Both are exported for composition, and the license list is ordered after the product
 * page. AboutProductViewModel reads its version strings from the entry assembly when it is
 * constructed. It opens the Announcements plugin by publishing a ReprocessDeepLink message on the
 * UI thread. LicensesViewModel loads an embedded attribution CSV when it is constructed and parses
 * each row into a DependancyInfo. It raises change notifications for its Can* guards whenever the
 * selection changes, so the launch actions are enabled only when the selected entry has a URL.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using Caliburn.Micro;

using Nito.Mvvm;

using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Properties;
using PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Settings;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.ViewModels;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.About;

[Export(typeof(IAboutCategoryViewModel))]
[Name(nameof(AboutProductViewModel))]
[Order]
public class AboutProductViewModel : Screen, IAboutCategoryViewModel
{
    private readonly IProductInformation _productInformation;
    private ICommand _navigateHyperlinkCommand;
    private readonly ITenantListProvider _tenantListProvider;
    private readonly IEventAggregator _eventAggregator;
    private readonly BindableCollection<string> _layerAttribution = new();

    [ImportingConstructor]
    public AboutProductViewModel(IProductInformation productInformation, LogsLinkViewModel logsLinkViewModel, ITenantListProvider tenantListProvider, IEventAggregator eventAggregator)
    {
        LogsLinkViewModel = logsLinkViewModel;
        _productInformation = productInformation;
        _tenantListProvider = tenantListProvider;
        _eventAggregator = eventAggregator;
        Header = new TextHeaderViewModel(Resources.About_Application_Label);

        // The entry assembly is the running executable, not necessarily this library, so both
        // version strings describe the host application.
        Assembly entryAssembly = Assembly.GetEntryAssembly();
        AssemblyName asmName = entryAssembly.GetName();
        Version = $"{asmName.Version.Major}.{asmName.Version.Minor}.{asmName.Version.Build}";
        // Read from the file version resource, which can differ from the assembly version used
        // above.
        BuildVersion = FileVersionInfo.GetVersionInfo(entryAssembly.Location).FileVersion;
    }

    public string BuildVersion { get; }
    public string MarketingVersion => "11.0.0";

    public string ApplicationName => _productInformation.ApplicationName;

    public string CopyrightInformation => _productInformation.CopyrightInformation;

    public LogsLinkViewModel LogsLinkViewModel { get; }

    public IEnumerable<string> LayerAttributions => _layerAttribution;

    // The version we prefer to display to most users.
    public string Version { get; }

    #region IAboutCategoryViewModel

    /// <summary>
    ///     Header for the grouping.
    /// </summary>
    public object Header { get; }

    /// <summary>
    /// UseShellExecute makes the shell open the string with its default handler, for example a
    /// browser for a web address, rather than trying to run it as a program.
    /// </summary>
    public void LaunchUri(string uri)
    {
        var sInfo = new ProcessStartInfo(uri)
        {
            UseShellExecute = true,
        };
        Process.Start(sInfo);
    }

    public async Task OpenAnnouncementsPlugin()
    {
        // ActiveTenant is read at click time, so the request targets whichever tenant is active at
        // that moment.
        var deepLinkArgs = new DeepLinkArgs { PluginName = "Announcements", RequestedTenantId = _tenantListProvider.ActiveTenant.TenantId };
        ReprocessDeepLink<DeepLinkArgs> message = new(deepLinkArgs);
        // Publishing the request on the aggregator, rather than navigating directly, lets
        // whichever handler processes deep links do the navigation on the UI thread.
        await _eventAggregator.PublishOnUIThreadAsync(message);
    }

    /// <summary>
    /// Command to open the announcements plugin from the hyperlink
    /// </summary>
    public ICommand NavigateHyperlinkCommand => _navigateHyperlinkCommand ?? (_navigateHyperlinkCommand = new AsyncCommand(OpenAnnouncementsPlugin));

    #endregion
}

[Export(typeof(IAboutCategoryViewModel))]
[Name(nameof(LicensesViewModel))]
[Order(After = nameof(AboutProductViewModel))]
public class LicensesViewModel : Screen, IAboutCategoryViewModel
{
    private readonly BindableCollection<DependancyInfo> _licenses = new();
    private DependancyInfo _selectedLicense;

    [ImportingConstructor]
    public LicensesViewModel()
    {
        Header = new TextHeaderViewModel(Resources.Label_Licenses);
        // Initialize runs synchronously and returns a completed task, so the list is filled before
        // the constructor returns.
        NotifyTask.Create(Initialize);
    }

    private Task Initialize()
    {
        var assembly = Assembly.GetExecutingAssembly();
        // Follows manifest resource naming: the assembly name, then the folder path joined by
        // dots, then the file name.
        string fileName = $"{assembly.GetName().Name}.Resources.attribution.csv";
        using var stream = assembly.GetManifestResourceStream(fileName);
        using StreamReader reader = new(stream);
        List<DependancyInfo> items = new();

        // eat up header
        reader.ReadLine();

        string line;
        while ((line = reader.ReadLine()) != null)
        {
            items.Add(new DependancyInfo(line));
        }

        // Entries whose Id starts with "MELSALIO." are dropped so only third-party components are
        // listed.
        items = items.Where(d => !d.Id.StartsWith("MELSALIO.")).ToList();

        // Sorted by Title with the default string comparer before the items are added, so the
        // first title alphabetically becomes the initial selection.
        _licenses.AddRange(items.OrderBy(l => l.Title));

        // Null when no rows remain after filtering, which leaves both Can* guards false.
        SelectedLicense = _licenses.FirstOrDefault();
        return Task.CompletedTask;
    }

    #region IAboutCategoryViewModel

    public IEnumerable<DependancyInfo> Licenses => _licenses;

    public DependancyInfo SelectedLicense
    {
        get => _selectedLicense;
        set
        {
            // The two guard notifications are raised on every assignment, so bound launch buttons
            // re-evaluate whenever the selection changes.
            Set(ref _selectedLicense, value);
            NotifyOfPropertyChange(() => CanLaunchLicenseUrl);
            NotifyOfPropertyChange(() => CanLaunchProjectUrl);
        }
    }

    public object Header { get; }

    #endregion

    /// <summary>
    /// Under Caliburn's Can* convention this guard enables LaunchLicenseUrl. It is false when
    /// nothing is selected or the CSV row had a blank license URL.
    /// </summary>
    public bool CanLaunchLicenseUrl => SelectedLicense?.HasLicenseUrl ?? false;

    public bool CanLaunchProjectUrl => SelectedLicense?.HasProjectUrl ?? false;

    /// <summary>
    /// When invoked through its guard, SelectedLicense is non-null and LicenseUrl holds the CSV
    /// value rather than the "Unknown" placeholder.
    /// </summary>
    public void LaunchLicenseUrl()
    {
        var sInfo = new ProcessStartInfo(SelectedLicense.LicenseUrl)
        {
            UseShellExecute = true,
        };
        Process.Start(sInfo);
    }

    public void LaunchProjectUrl()
    {
        var sInfo = new ProcessStartInfo(SelectedLicense.ProjectUrl)
        {
            UseShellExecute = true,
        };
        Process.Start(sInfo);
    }
}

[DebuggerDisplay("{Name}")]
public class DependancyInfo
{
    /// <summary>
    /// The regex splits at a comma only when an even number of double quotes follows it, and the
    /// quotes are then removed from every field. Example: a,"b, c",d gives the three fields a, b, c
    /// as one field, and d.
    /// </summary>
    public DependancyInfo(string line)
    {
        // Commas inside quoted fields (e.g. "Copyright 2008, 2023") don't split them.
        string[] items = Regex.Split(line, ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)").Select(item => item.Replace("\"", "")).ToArray();

        Id = items[0];
        Version = items[1];
        Title = items[2];
        // A blank license name falls back to the localized Unknown label; the other blank fields
        // fall back to the literal "Unknown".
        LicenseName = string.IsNullOrWhiteSpace(items[3]) ? Resources.Label_Unknown : items[3];
        LicenseUrl = string.IsNullOrWhiteSpace(items[4]) ? "Unknown" : items[4];
        ProjectUrl = string.IsNullOrWhiteSpace(items[5]) ? "Unknown" : items[5];
        Copyright = string.IsNullOrWhiteSpace(items[6]) ? "Unknown" : items[6];
        Authors = string.IsNullOrWhiteSpace(items[7]) ? "Unknown" : items[7];

        // Tests the raw fields rather than the properties, because the properties are never blank
        // once a placeholder has been applied.
        HasLicenseUrl = !string.IsNullOrWhiteSpace(items[4]);
        HasProjectUrl = !string.IsNullOrWhiteSpace(items[5]);
    }

    public string Id { get; }
    public string Title { get; }
    public string Version { get; }
    public string LicenseName { get; }
    public string LicenseUrl { get; }
    public string ProjectUrl { get; }
    public string Copyright { get; }
    public string Authors { get; }
    public bool HasLicenseUrl { get; }
    public bool HasProjectUrl { get; }
}
