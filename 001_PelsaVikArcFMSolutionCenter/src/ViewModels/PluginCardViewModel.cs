/*
 * Wraps one plugin pane view model as a sortable card. The name comes from the pane's header text.
 * The icon comes from the pane itself when it implements IProvidePluginIcon, and otherwise from
 * the application resource "GenericAppLogoPath". The constructor subscribes to the pane's
 * PropertyChanged so later icon changes reach PluginIcon. Ordering and equality rest only on
 * AppName.
 */
using Caliburn.Micro;
using JetBrains.Annotations;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using System;
using System.ComponentModel.Composition;
using System.Windows;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels
{
    [System.Diagnostics.DebuggerDisplay("{AppName}")]
    public class PluginCardViewModel : Screen, IComparable<PluginCardViewModel>, IEquatable<PluginCardViewModel>
    {
        public ISolutionCenterPaneViewModel Plugin { get; }

        private string _appName;
        private bool _isLocalPlugin = false;
        private object _pluginIcon;

        [ImportingConstructor]
        [UsedImplicitly]
        public PluginCardViewModel(ISolutionCenterPaneViewModel pluginViewModel)
        {
            Plugin = pluginViewModel;
            // A null Header leaves the name null, which CompareTo sorts before any non-null name.
            _appName = pluginViewModel.Header?.Text;
            if (Plugin is IProvidePluginIcon providePluginIcon)
            {
                PluginIcon = providePluginIcon.PluginIcon;
            }
            else
            {
                PluginIcon = Application.Current.Resources["GenericAppLogoPath"];
            }

            Plugin.PropertyChanged += Plugin_PropertyChanged;
        }

        private void Plugin_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only a change named "PluginIcon" is copied, and only from a sender that implements
            // IProvidePluginIcon.
            if (e.PropertyName == nameof(PluginIcon))
            {
                if (sender is IProvidePluginIcon providePluginIcon)
                {
                    PluginIcon = providePluginIcon.PluginIcon;
                }
            }
        }

        public object PluginIcon
        {
            get => _pluginIcon;
            private set => Set(ref _pluginIcon, value);
        }

        public bool IsLocalPlugin
        {
            get => _isLocalPlugin;
            set => Set(ref _isLocalPlugin, value);
        }

        public string AppName
        {
            get => _appName;
            set
            {
                // An unchanged value returns early, so bound views get no change notice.
                if (value == _appName) return;
                _appName = value;
                NotifyOfPropertyChange(() => AppName);
            }
        }

        [UsedImplicitly]
        public int CompareTo(PluginCardViewModel other)
        {
            // The ordinal comparison is case-sensitive, so "beta" sorts after "Zeta" because 'b'
            // (98) is above 'Z' (90).
            return Equals(AppName, other?.AppName) ? 0 : string.Compare(AppName, other?.AppName, StringComparison.Ordinal);
        }

        public bool Equals(PluginCardViewModel other)
        {
            return Equals(AppName, other?.AppName);
        }
    }
}
