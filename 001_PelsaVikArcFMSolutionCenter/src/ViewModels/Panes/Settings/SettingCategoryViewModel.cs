/*
 * Groups the settings pages of one category under a header, with one page active at a time. The
 * category's IsVisible is true while any page is visible and is recomputed whenever a page raises
 * a change for IsVisible. A deep link whose "settingsPage" parameter matches a page's DeepLinkName
 * activates that page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.Desktop.Common.DeepLinking;
using PelsaVik.Desktop.Common.ViewModels;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Settings
{
    public class SettingCategoryViewModel : Conductor<ISettingsViewModel>.Collection.OneActive
    {
        private bool _isVisible;

        public SettingCategoryViewModel(string group, IEnumerable<ISettingsViewModel> settings)
        {
            Items.AddRange(settings);
            Header = new TextHeaderViewModel(group);
            IsVisible = Items.Any(p => p.IsVisible);

            // Only pages that implement INotifyPropertyChanged can update the category's
            // visibility later.
            foreach (var item in Items.OfType<INotifyPropertyChanged>())
            {
                item.PropertyChanged += Item_PropertyChanged;
            }
        }

        public async Task HandleAsync(DeepLinkProcessed<DeepLinkArgs> message)
        {
            if (message.DeepLinkArgs.ExtraParameters != null
                && message.DeepLinkArgs.ExtraParameters.ContainsKey("settingsPage"))
            {
                // Casts every item to IHaveDeepLinkName, so each page must implement it or the
                // lookup throws InvalidCastException.
                var setting =
                    Items.FirstOrDefault(i => ((IHaveDeepLinkName)i).DeepLinkName
                                              == message.DeepLinkArgs.ExtraParameters["settingsPage"].ToString()
                    );
                if (setting != null)
                {
                    await ActivateItemAsync(setting);
                }
            }
        }

        public TextHeaderViewModel Header { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set => Set(ref _isVisible, value);
        }

        private void Item_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ISettingsViewModel.IsVisible))
            {
                IsVisible = Items.Any(p => p.IsVisible);
            }
        }
    }
}
