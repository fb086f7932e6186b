/*
 * Represents one plugin package in the plugins pane. It splits the package description into a
 * title and a description, compares the installed and available versions, and runs install and
 * uninstall through a SaveCancelDeleteViewModel whose Save and Delete buttons map to Install and
 * Uninstall. It also captures a keyboard shortcut for the plugin by hooking the main window's
 * PreviewKeyDown. Shortcuts are coordinated across instances through the event aggregator: setting
 * a gesture publishes PluginShortcutSet, and any other instance holding the same gesture text
 * clears its own. The version comparison runs in InitializeAsync, which the constructor starts and
 * which may publish PluginOutOfDateEvent.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Caliburn.Micro;
using Nito.Mvvm;
using NuGet.Versioning;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Messaging;
using PelsaVik.ArcFMSolutionCenter.PluginManagement;
using PelsaVik.ArcFMSolutionCenter.PluginManagement.Models;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common.Input;
using PelsaVik.Desktop.Common.ViewModels;
using PelsaVik.Desktop.Common.ViewModels.Notifications;
using ILog = Common.Logging.ILog;
using LogManager = Common.Logging.LogManager;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Plugin
{
    public class PackageInfoViewModel :
        Screen,
        IHandle<PluginShortcutSet>
    {
        private readonly IProductionStatus _productionStatus;
        private readonly IPluginManager _pluginMgr;
        private readonly INotificationService _notifications;
        private readonly IEventAggregator _events;
        private readonly PluginManagerConfiguration _pluginConfig;
        /// <summary>
        /// Turns the stored gesture display text back into a KeyGesture when a shortcut is
        /// re-published after install.
        /// </summary>
        private readonly KeyGestureConverter _keyGestureConverter;

        private string _latestVersion;
        private string _installedVersion;
        private bool _pluginOutOfDate;
        private bool _restartRequired;
        private bool _uninstalled;
        private bool _isNewerVersionInstalled;
        private bool _packageIsVisible;
        /// <summary>
        /// The committed shortcut as display text, or null for none; it differs from GestureText
        /// while a capture is in progress, and DeactivateKeyBindingCapture restores GestureText
        /// from it.
        /// </summary>
        private string _keyGestureText;
        private string _gestureText = "None";
        private bool _setKeyBindingIsEnabled = true;

        public PackageInfoViewModel(PluginIdentity plugin, 
            Services.Implementation.ShortcutKeyBindingValueDocument shortcutKeyBindings, IProductionStatus productionStatus, IPluginManager pluginMgr,
            INotificationService notifications, IEventAggregator events, PluginManagerConfiguration pluginConfig)
        {
            _keyGestureConverter = new KeyGestureConverter();

            // The Cancel button is hidden. CanSaveFunction and CanDeleteFunction are read lazily,
            // so EditDialog.RaiseChanged must be called after any state change for the buttons to
            // update.
            EditDialog = new SaveCancelDeleteViewModel(notifications)
            {
                CancelVisibility = Visibility.Collapsed,

                SaveText = Properties.Resources.Label_Install,
                CanSaveFunction = () => CanInstall,

                DeleteText = Properties.Resources.Label_Uninstall,
                DeleteConfirmationMessage = Properties.Resources.Are_you_sure,
                CanDeleteFunction = () => CanUnInstall,

                SaveAction = async () => await Install(),
                DeleteAction = async () => await Uninstall(),
            };

            // Subscribes to PluginShortcutSet so this instance can give up a shortcut that another
            // plugin claims.
            events.SubscribeOnPublishedThread(this);

            Plugin = plugin ?? throw new ArgumentNullException(nameof(plugin));

            try
            {
                // An icon URL that is not a valid absolute URI makes the Uri constructor throw;
                // the exception is logged as a warning and ImageURL stays null.
                ImageURL = !string.IsNullOrWhiteSpace(Plugin.IconUrl) ? new Uri(Plugin.IconUrl) : null;
            }
            catch (Exception e)
            {
                Log.Warn(e);
            }

            if (shortcutKeyBindings != null)
            {
                // Takes the first binding key that begins with the plugin Id; its value is the
                // gesture display text.
                var keyBindingName = shortcutKeyBindings.KeyBindings.Keys.FirstOrDefault(k =>k.StartsWith(Plugin.Id));
                if (keyBindingName != null)
                {
                    GestureText = shortcutKeyBindings.KeyBindings[keyBindingName];
                    // Copied after the GestureText setter has normalised the value, so a blank
                    // stored value becomes the no-binding text rather than empty.
                    _keyGestureText = GestureText;
                }
            }

            _productionStatus = productionStatus;
            _pluginMgr = pluginMgr;
            _notifications = notifications;
            _events = events;
            _pluginConfig = pluginConfig;

            // Splits at the first colon, so "Tools: Adds layers" gives Title "Tools" and
            // Description " Adds layers", keeping the leading space. Without a colon, both hold
            // the full text.
            int stringSeparator = Plugin.Description.IndexOf(':');
            if (stringSeparator != -1)
            {
                Description = Plugin.Description.Substring(stringSeparator + 1);
                Title = Plugin.Description.Substring(0, stringSeparator);
            }
            else
            {
                Description = Plugin.Description;
                Title = Plugin.Description;
            }

            // InstalledVersion stays null when nothing is installed, and NotInstalled and
            // CanUnInstall depend on that null.
            var installedPackageVersion = pluginMgr.GetInstalledPackageVersion(plugin.Id);
            if(installedPackageVersion != null)
            {
                InstalledVersion = installedPackageVersion.ToString();
            }

            // Using "is true" on the Enabled flag treats both a missing early-access entry and an
            // entry that is not enabled as false.
            var earlyAccess = _pluginMgr.EarlyAccessResources.FirstOrDefault(p=> p.PackageId == plugin.Id);

            //make version visible if it is stable, outside production, early access enabled or already installed
            PackageIsVisible = plugin.IsStableVersion || !productionStatus.IsProduction || earlyAccess?.Enabled is true || !string.IsNullOrWhiteSpace(InstalledVersion);

            // Fire-and-forget: the constructor returns before the version flags are known, and
            // InitializeAsync refreshes the dialog buttons when it finishes.
            NotifyTask.Create(InitializeAsync);

        }

        /// <summary>
        /// For example, with installed "1.2.0" and latest "1.1.0", IsNewerVersionInstalled is set;
        /// with latest "1.3.0", PluginOutOfDateEvent is published and then PluginOutOfDate is set.
        /// Equal versions, or no installed version, set neither flag.
        /// </summary>
        private async Task InitializeAsync()
        {
            LatestVersion = Plugin.Version;

            if (InstalledVersion != null && LatestVersion != null && SemanticVersion.Parse(InstalledVersion) > SemanticVersion.Parse(LatestVersion))
            {
                IsNewerVersionInstalled = true;
            }
            else if (InstalledVersion != null && LatestVersion == null)
            {
                IsNewerVersionInstalled = true;
            }
            else if (InstalledVersion != null && LatestVersion != null && SemanticVersion.Parse(LatestVersion) > SemanticVersion.Parse(InstalledVersion))
            {
                await _events.PublishOnUIThreadAsync(new PluginOutOfDateEvent(Plugin.Id));
                PluginOutOfDate = true;
            }

            EditDialog.RaiseChanged();
        }

        public SaveCancelDeleteViewModel EditDialog { get; }

        public PluginIdentity Plugin { get; }

        public string ID => Plugin.Id;

        public string Description { get; set; }

        public string ReleaseNotes => Plugin.ReleaseNotes;        

        public string Title { get; set; }

        public Uri ImageURL { get; }

        /// <summary>
        /// Disables the set button and shows the waiting prompt, then handles every key pressed in
        /// the main window until ViewOnPreviewKeyDown ends the capture or the screen deactivates.
        /// If there is no main window, no handler is attached and the button stays disabled until
        /// deactivation.
        /// </summary>
        public void SetKeyBinding()
        {
            SetKeyBindingIsEnabled = false;
            GestureText = Properties.Resources.WaitingKeyBinding_Text;

            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.PreviewKeyDown += ViewOnPreviewKeyDown;
            }
        }

        /// <summary>
        /// The old gesture text is published before _keyGestureText is cleared, so listeners know
        /// which shortcut to drop. The message is sent only when the package is installed.
        /// </summary>
        public async Task ClearKeyBinding()
        {           
            GestureText = Properties.Resources.NoKeyBinding_Text;
            
            if (_pluginMgr.GetInstalledPackageVersion(Plugin.Id) != null)
            {
                //raise all panels with the keyGestureText passed. Used to deactivate it accordingly.
                await _events.PublishOnUIThreadAsync(new PluginShortcutUnset { PackageId = Plugin.Id, KeyGestureText = _keyGestureText });
            }

            _keyGestureText = null;
        }

        /// <summary>
        /// When SkipLoadingPlugins is false, this is true only if the plugin is not out of date,
        /// InstalledVersion is null, the manager reports no installed version, and Uninstall has
        /// not run on this instance. When SkipLoadingPlugins is true, only _uninstalled can block
        /// it.
        /// </summary>
        public bool CanInstall
        {
            get
            {
                if ((NotInstalled || _pluginConfig.SkipLoadingPlugins) && (_pluginMgr.GetInstalledPackageVersion(Plugin.Id) == null || _pluginConfig.SkipLoadingPlugins))
                {
                    return !_uninstalled;
                }
                return false;
            }
        }

        public bool CanUnInstall => InstalledVersion != null;

        /// <summary>
        /// The dependent properties are computed rather than stored, so the setter raises a change
        /// for each of them.
        /// </summary>
        public string InstalledVersion
        {
            get => _installedVersion;
            set
            {
                Set(ref _installedVersion, value);
                NotifyOfPropertyChange(() => IsInstalled);
                NotifyOfPropertyChange(() => NotInstalled);
                NotifyOfPropertyChange(() => IsNewerVersionInstalled);
                NotifyOfPropertyChange(() => CanInstall);
                NotifyOfPropertyChange(() => CanUnInstall);
            }
        }

        public bool PluginOutOfDate
        {
            get => _pluginOutOfDate;
            set => Set(ref _pluginOutOfDate, value);
        }

        public bool RestartRequired
        {
            get => _restartRequired;
            set => Set(ref _restartRequired, value);
        }

        /// <summary>
        /// Compares the installed and latest version strings exactly, not as semantic versions.
        /// </summary>
        public bool IsInstalled => !PluginOutOfDate && InstalledVersion != null && (InstalledVersion == LatestVersion) && !RestartRequired;

        public bool NotInstalled => !PluginOutOfDate && InstalledVersion == null;

        public bool PackageIsVisible
        {
            get => _packageIsVisible;
            set => Set(ref _packageIsVisible, value);

        }

        public bool IsNewerVersionInstalled
        {
            get => _isNewerVersionInstalled;
            set => Set(ref _isNewerVersionInstalled, value);
        }

        public string LatestVersion
        {
            get => _latestVersion;
            set => Set(ref _latestVersion, value);
        }

        /// <summary>
        /// Never stores a blank value: null or whitespace becomes the no-binding text. A change is
        /// raised even when the value is the same.
        /// </summary>
        public string GestureText
        {
            get => _gestureText;
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                {
                    value = Properties.Resources.NoKeyBinding_Text;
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

        /// <summary>
        /// Ends any capture in progress so the window key handler does not stay attached after the
        /// screen is left.
        /// </summary>
        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellation)
        {
            await base.OnDeactivateAsync(close, cancellation);
            DeactivateKeyBindingCapture();
        }

        /// <summary>
        /// Removing a handler that was never attached does nothing. Restoring from _keyGestureText
        /// shows the committed shortcut, or the no-binding text when it is null.
        /// </summary>
        private void DeactivateKeyBindingCapture()
        {
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.PreviewKeyDown -= ViewOnPreviewKeyDown;
            }

            GestureText = _keyGestureText;
            SetKeyBindingIsEnabled = true;
        }

        /// <summary>
        /// Because this is an async void event handler, exceptions cannot reach a caller, so all of
        /// them are caught here and logged.
        /// </summary>
        private async void ViewOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            try //This try catch block is needed for Work when the View is PreviewKeyDown then the window close
            {
                // Marks every key as handled so the keys pressed during capture do not reach other
                // controls.
                e.Handled = true;

                // While Alt is held, WPF reports Key.System and puts the real key in SystemKey;
                // for example, Alt+F arrives as Key.System with SystemKey F.
                var key = e.Key == Key.System ? e.SystemKey : e.Key;

                //if the key is escape, we consider that the key binding window should be closed
                if (key == Key.Escape)
                {
                    DeactivateKeyBindingCapture();
                    return;
                }
                //if the key is a modifier we consider that it is part of a combination still being pressed so we avoid tracking it, also when modifier is none.
                if (key == Key.LeftAlt || key == Key.LeftShift || key == Key.LeftCtrl || key == Key.LWin || key == Key.RightAlt || key == Key.RightShift || key == Key.RightCtrl || key == Key.RWin || e.KeyboardDevice.Modifiers == ModifierKeys.None)
                {
                    return;
                }

                try
                {
                    // The KeyGesture constructor throws NotSupportedException for combinations WPF
                    // does not accept as gestures; capture then stays active and waits for another
                    // combination.
                    var keyGesture = new KeyGesture(key, e.KeyboardDevice.Modifiers);
                    _keyGestureText = keyGesture.ToDisplayString();

                    //if there is no plugin installed the event should not be raised, otherwise it would just reset the visual element.
                    if ((SemanticVersion)_pluginMgr.GetInstalledPackageVersion(Plugin.Id) != null)
                    {
                        await _events.PublishOnUIThreadAsync(new PluginShortcutSet { PackageId = Plugin.Id, KeyGesture = keyGesture });
                    }
                }
                catch (NotSupportedException)
                {
                    return;
                }
                // Capture ends only after a valid gesture has been recorded.
                DeactivateKeyBindingCapture();
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }

        /// <summary>
        /// PreventAppClose blocks closing the application for the duration. After installing, the
        /// installed version is re-read, and a stored shortcut is re-published so it is registered,
        /// which also makes other instances with the same gesture clear theirs.
        /// </summary>
        public async Task Install()
        {
            using (new PreventAppClose(_notifications))
            {
                await EditDialog.ConfirmDialog.ExecuteAction(async () =>
                {
                    try
                    {
                        await _pluginMgr.Install(Plugin);
                        var version = _pluginMgr.GetInstalledPackageVersion(Plugin.Id);
                        InstalledVersion = version.OriginalVersion;
                        EditDialog.RaiseChanged();

                        if (!string.IsNullOrEmpty(_keyGestureText))
                        {
                            var keyGesture = (KeyGesture)_keyGestureConverter.ConvertFromString(_keyGestureText);

                            if ((SemanticVersion)_pluginMgr.GetInstalledPackageVersion(Plugin.Id) != null)
                            {
                                await _events.PublishOnUIThreadAsync(new PluginShortcutSet { PackageId = Plugin.Id, KeyGesture = keyGesture });
                            }
                        }
                        else
                        {
                            GestureText = Properties.Resources.NoKeyBinding_Text;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is shown as a notification and not rethrown, so ExecuteAction
                        // sees the action complete normally.
                        _notifications.AddMessage(new ErrorNotificationViewModel(ex, "Install"));
                    }
                });
            }
        }

        public Task Uninstall()
        {
            using (new PreventAppClose(_notifications))
            {
                return EditDialog.ConfirmDialog.ExecuteAction(() =>
                {
                    try
                    {
                        _pluginMgr.Uninstall(Plugin);
                        // Clearing these flags makes NotInstalled true and CanUnInstall false.
                        InstalledVersion = null;
                        PluginOutOfDate = false;
                        IsNewerVersionInstalled = false;
                        // This flag keeps CanInstall false for the rest of this instance's life;
                        // the tooltips explain why both buttons are disabled.
                        _uninstalled = true;
                        EditDialog.RaiseChanged();
                        EditDialog.SaveToolTipText = Properties.Resources.Install_DisabledToolTip;
                        EditDialog.DeleteToolTipText = Properties.Resources.Uninstall_DisabledToolTip;
                        NotifyOfPropertyChange(() => NotInstalled);
                    }
                    catch (Exception ex)
                    {
                        _notifications.AddMessage(new ErrorNotificationViewModel(ex, "Uninstall"));
                    }

                    return Task.CompletedTask;
                });
            }
        }

        /// <summary>
        /// Gestures are compared by their display strings; when another plugin claims this one's
        /// gesture, this instance clears its own binding.
        /// </summary>
        public Task HandleAsync(PluginShortcutSet message, CancellationToken cancellation)
        {
            //skip itself
            if(message.PackageId == Plugin.Id)
            {
                return Task.CompletedTask;
            }

            if(message.KeyGesture.ToDisplayString() == _keyGestureText)
            {
                ClearKeyBinding();
            }


            return Task.CompletedTask;
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
