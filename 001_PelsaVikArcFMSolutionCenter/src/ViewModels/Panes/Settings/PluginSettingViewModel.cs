/*
 * Represents one plugin row in settings, showing its icon and its shortcut text and letting the
 * user record or clear a keyboard shortcut. SetKeyBinding starts capture by hooking preview key
 * and mouse events on the main window. The key handler turns a modifier-plus-key press into a
 * KeyGesture, and DeactivateKeyBindingCapture unhooks the events and restores the display. New and
 * cleared shortcuts are published as PluginShortcutSet and PluginShortcutUnset messages, but only
 * for installed plugins. Sorting and equality are delegated to the row's PluginCardViewModel.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using Caliburn.Micro;

using Common.Logging;
using ILog = Common.Logging.ILog;
using LogManager = Common.Logging.LogManager;

using JetBrains.Annotations;

using PelsaVik.ArcFMSolutionCenter.Messaging;
using PelsaVik.ArcFMSolutionCenter.PluginManagement;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Models;
using PelsaVik.ArcFMSolutionCenter.Services.Implementation;
using PelsaVik.Desktop.Common.Input;
using PelsaVik.ArcFMSolutionCenter.Properties;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Settings
{
    public class PluginSettingViewModel : Screen, IComparable<PluginSettingViewModel>, IEquatable<PluginSettingViewModel>
    {
        public PluginCardViewModel PluginCardViewModel { get; }

        private readonly PluginIdentity _plugin;
        private readonly IPluginManager _pluginMgr;
        private readonly IEventAggregator _eventAggregator;
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Text shown in the UI, which can be a placeholder such as the waiting or no-binding text.
        /// </summary>
        private string _gestureText;
        /// <summary>
        /// Last confirmed gesture; it is restored into GestureText when capture ends and sent with
        /// the unset message.
        /// </summary>
        private string _keyGestureText;
        private bool _setKeyBindingIsEnabled = true;
        private Uri _imageUrl;

        public PluginSettingViewModel(PluginIdentity plugin, 
            ShortcutKeyBindingValueDocument shortcutKeyBindings, 
            IPluginManager pluginMgr, 
            IEventAggregator eventAggregator,
            PluginCardViewModel pluginCardViewModel)
        {
            _plugin = plugin;
            _pluginMgr = pluginMgr;
            _eventAggregator = eventAggregator;
            PluginCardViewModel = pluginCardViewModel;
            _gestureText = Resources.NoKeyBinding_Text;
            
            // Any stored key that begins with the plugin's Id counts as a match, and the first one
            // found is used.
            var key = shortcutKeyBindings.KeyBindings.Keys.FirstOrDefault(k => k.StartsWith(plugin.Id));
            if (key != null)
            {
                GestureText = shortcutKeyBindings.KeyBindings[key];
                // Copies the value after the setter has normalised it, so a blank stored binding
                // leaves the no-binding text here as well.
                _keyGestureText = GestureText;
            }

            try
            {
                // An IconUrl that the Uri constructor rejects lands in the catch below; it is
                // logged as a warning and ImageURL stays null.
                ImageURL = string.IsNullOrEmpty(_plugin.IconUrl)
                    ? null
                    : new Uri(_plugin.IconUrl);
            }
            catch (Exception e)
            {
                Log.Warn(e);
            }
        }
        public Uri ImageURL
        {
            get => _imageUrl;
            set => Set(ref _imageUrl, value);
        }

        public string GestureText
        {
            get => _gestureText;

            // Null or whitespace is shown as the no-binding text; change notification is raised
            // even when the value is unchanged.
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = Resources.NoKeyBinding_Text;
                }
                _gestureText = value;
                NotifyOfPropertyChange(() => GestureText);
            }
        }

        public bool SetKeyBindingIsEnabled
        {
            get => _setKeyBindingIsEnabled;
            set => Set(ref _setKeyBindingIsEnabled, value);
        }

        public void SetKeyBinding()
        {
            // Disables the button and shows the waiting text while capture runs;
            // DeactivateKeyBindingCapture undoes both.
            SetKeyBindingIsEnabled = false;
            GestureText = Resources.WaitingKeyBinding_Text;
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.PreviewKeyDown += ViewOnPreviewKeyDown;
                Application.Current.MainWindow.PreviewMouseDown += OnPreviewMouseDown;
            }
        }

        public async Task ClearKeyBinding()
        {
            GestureText = Resources.NoKeyBinding_Text;

            if (_pluginMgr.GetInstalledPackageVersion(_plugin.Id) != null)
            {
                // The unset message carries the gesture being removed, which is why
                // _keyGestureText is cleared only afterwards.
                await _eventAggregator.PublishOnUIThreadAsync(new PluginShortcutUnset()
                    {PackageId = _plugin.Id, KeyGestureText = _keyGestureText});
            }

            _keyGestureText = null;
        }

        /// <summary>
        /// Any mouse click during capture ends it and keeps the previous shortcut.
        /// </summary>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            DeactivateKeyBindingCapture();
        }

        /// <summary>
        /// Because this is async void, everything is wrapped in a try block; an exception escaping
        /// it could not be caught by a caller.
        /// </summary>
        private async void ViewOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Marks every key handled so no other control reacts to keys pressed during
                // capture.
                e.Handled = true;
                // With Alt held, WPF reports Key.System and puts the real key in SystemKey.
                var key = e.Key == Key.System ? e.SystemKey : e.Key;
                if (key == Key.Escape)
                {
                    DeactivateKeyBindingCapture();
                    return;
                }
                // ignore modifier keys pressed on their own
                if (key != Key.LeftAlt && key != Key.LeftShift && key != Key.LeftCtrl && key != Key.LWin && key != Key.RightAlt && key != Key.RightShift && key != Key.RightCtrl && key != Key.RWin)
                {
                    // require a modifier key
                    if (e.KeyboardDevice.Modifiers != ModifierKeys.None)
                    {
                        try
                        {
                            // For example, Ctrl+Shift+P produces the display string
                            // "Ctrl+Shift+P"; combinations that KeyGesture rejects throw
                            // NotSupportedException.
                            var gesture = new KeyGesture(key, e.KeyboardDevice.Modifiers);
                            // Stored before the installed check, so the new gesture is shown even
                            // when no message is published.
                            _keyGestureText = gesture.ToDisplayString();
                            if (_pluginMgr.GetInstalledPackageVersion(_plugin.Id) != null)
                            {
                                await _eventAggregator.PublishOnUIThreadAsync(new PluginShortcutSet()
                                    {PackageId = _plugin.Id, KeyGesture = gesture});
                            }
                        }
                        catch (NotSupportedException)
                        {
                            // The gesture is not supported; wait for the next keypress to come in.
                            return;
                        }

                        // Reached only after a valid gesture; a bare key with no modifier leaves
                        // capture running for the next press.
                        DeactivateKeyBindingCapture();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public int CompareTo([CanBeNull] PluginSettingViewModel other)
        {
            return PluginCardViewModel.CompareTo(other.PluginCardViewModel);
        }

        public bool Equals([CanBeNull] PluginSettingViewModel other)
        {
            return Equals(PluginCardViewModel, other?.PluginCardViewModel);
        }

        private void DeactivateKeyBindingCapture()
        {
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.PreviewKeyDown -= ViewOnPreviewKeyDown;
                Application.Current.MainWindow.PreviewMouseDown -= OnPreviewMouseDown;
            }
            // A null _keyGestureText shows as the no-binding text, through the GestureText setter.
            GestureText = _keyGestureText;
            SetKeyBindingIsEnabled = true;
        }

    }
}
