using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

using Caliburn.Micro;

using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Properties;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.ViewModels;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.About;

/// <summary>
///     Backstage pane that displays the about pages of the solution center and can be deep linked to.
/// </summary>
[Export(typeof(ISolutionCenterPaneViewModel))]
[Name("AboutBackstageViewModel")]
[Order]
public class AboutBackstageViewModel : Conductor<IAboutCategoryViewModel>.Collection.OneActive, ISolutionCenterPaneViewModel, IHaveDeepLinkName, IProvidePluginIcon
{
    /// <summary>
    /// Shared deep link name so other code can route to this pane.
    /// </summary>
    internal const string AboutDeepLinkName = "About";
    private readonly IEnumerable<Lazy<IAboutCategoryViewModel, IOrderable>> _categories;
    private BindableCollection<IAboutCategoryViewModel> _aboutPages;
    private string _displayName = string.Empty;

    /// <summary>
    ///     Creates a new instance of <see cref="AboutBackstageViewModel" />.
    /// </summary>
    public AboutBackstageViewModel()
    {
    }

    /// <summary>
    ///     Creates a new instance of <see cref="AboutBackstageViewModel" />.
    /// </summary>
    /// <param name="categories">Product about categories</param>
    [ImportingConstructor]
    public AboutBackstageViewModel([ImportMany] IEnumerable<Lazy<IAboutCategoryViewModel, IOrderable>> categories)
    {
        _categories = categories;
    }

    /// <summary>
    /// Only settable by derived types, so the name may be left null.
    /// </summary>
    public string Name { get; protected set; }

    public override string DisplayName { get => _displayName; set
        {
            // Skips assignment and notification when the value is unchanged, so bindings are not
            // refreshed needlessly.
            if (value == _displayName)
                return;

            _displayName = value;
            NotifyOfPropertyChange(() => DisplayName);
        }
    }

    public TextHeaderViewModel Header { get; } = new(Resources.About_Application_Label);
    public bool IsVisible { get; set; }

    /// <summary>
    /// Structured collection of About product, licensing and product attribution.
    /// </summary>
    public IObservableCollection<IAboutCategoryViewModel> AboutPages => _aboutPages ?? (_aboutPages = BuildPartsCollection());

    private BindableCollection<IAboutCategoryViewModel> BuildPartsCollection()
    {
        // Creates each category through its Lazy value here, in the order given by the IOrderable
        // metadata.
        return new BindableCollection<IAboutCategoryViewModel>(_categories.Order().Select(p => p.Value));
    }

    public string DeepLinkName => AboutDeepLinkName;

    /// <summary>
    /// Looks up the icon by key in the application-wide resources, so that key must be defined
    /// there.
    /// </summary>
    public object PluginIcon => System.Windows.Application.Current.Resources["About_White"];
}
