/*
 * Backs the Appearance settings page, which edits the icon scaling and the background image and
 * writes both through ApplicationSettingsManager. The constructor subscribes to scaling changes
 * and starts InitializeAsync in the background without awaiting it; that method loads the saved
 * scaling and sets the theme toggle's visibility from a feature flag. Edits stay in the properties
 * until Save applies them or Cancel reverts them. While a background file uploads, a Progress
 * callback feeds the upload properties, and the screen refreshes them at most every half second.
 * Save and Cancel both clear the chosen file and finish by calling the base Initialize.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Properties;
using PelsaVik.ArcFMSolutionCenter.Services.Implementation;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Client.Common.Validation;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.ViewModels;
using static PelsaVik.Desktop.Common.ViewModels.SaveEditDialog;
using PelsaVik.FeatureFlags.Contracts;
using PelsaVik.KvStorage.SDK.BlobManagement;


namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Panes.Settings
{
    [Export(typeof(ISettingsViewModel))]
    [Name(nameof(AppearanceViewModel))]
    [Order]
    public class AppearanceViewModel : NoDelete, ISettingsViewModel, IHaveDeepLinkName
    {
        public string DeepLinkName { get; } = "Appearance";

        public string Category { get; } = "Appearance";

        public bool IsVisible { get; } = true;

        private readonly ApplicationSettingsManager _applicationSettingsManager;

        private readonly IFeatureFlagRepository _featureFlagRepository;

        private int _iconScaling;
        /// <summary>
        /// Last scaling value read from the settings manager; Cancel restores IconScaling to it.
        /// </summary>
        private int _originalIconScaling;
        private string _uploadFileName;
        /// <summary>
        /// Time of the last progress refresh; Progress_ProgressChanged compares against it to
        /// throttle updates, starting from construction time.
        /// </summary>
        private DateTime _lastUpdatedUi = DateTime.Now;
        private double _uploadingProgress;
        private bool _uploading;
        private long _bytesSent;
        private string _speed;
        private string _timeRemaining;
        private Visibility _themeToggleVisibility;

        [ImportingConstructor]
        public AppearanceViewModel(
            ApplicationSettingsManager applicationSettingsManager,
            IFeatureFlagRepository featureFlagRepository,
            ICoreServiceClients serviceClients,
            INotificationService notificationService)
            : base(notificationService)
        {
            _applicationSettingsManager = applicationSettingsManager;
            _featureFlagRepository = featureFlagRepository;
            Header = new TextHeaderViewModel(Resources.Settings_Appearance);

            // External scaling changes update this page through
            // ApplicationSettingsManager_IconScalingChanged.
            applicationSettingsManager.IconScalingChanged.Subscribe(ApplicationSettingsManager_IconScalingChanged);

            // these can run in the background
            Nito.Mvvm.NotifyTask.Create(InitializeAsync);
        }

        public TextHeaderViewModel Header { get; }

        public double UploadingProgress
        {
            get => _uploadingProgress;

            set => Set(ref _uploadingProgress, value);
        }

        public long BytesSent
        {
            get => _bytesSent;

            set => Set(ref _bytesSent, value);
        }

        public string Speed
        {
            get => _speed;

            set => Set(ref _speed, value);
        }

        public string TimeRemaining
        {
            get => _timeRemaining;

            set => Set(ref _timeRemaining, value);
        }

        public bool Uploading
        {
            get => _uploading;

            set => Set(ref _uploading, value);
        }

        [ChangeTrackedProperty]
        public int IconScaling
        {
            get => _iconScaling;
            // Clamps to the 50 to 150 range before storing, so 200 becomes 150 and 30 becomes 50.
            set
            {
                if (value > 150)
                {
                    value = 150;
                }
                else if (value < 50)
                {
                    value = 50;
                }
                Set(ref _iconScaling, value);
            }
        }

        [ChangeTrackedProperty]
        public string UploadFileName
        {
            get => _uploadFileName;
            set => Set(ref _uploadFileName, value);
        }

        public Visibility ThemeToggleVisibility
        {
            get => _themeToggleVisibility;

            set => Set(ref _themeToggleVisibility, value);
        }

        /// <summary>
        /// Takes the new value as both the current and the original scaling, so a later Cancel
        /// reverts to it rather than to an older value.
        /// </summary>
        private void ApplicationSettingsManager_IconScalingChanged(IconScalingValueArgs e)
        {
            IconScaling = e.IconScaling;
            _originalIconScaling = e.IconScaling;
            Initialize();
        }

        private async Task InitializeAsync()
        {
            // After ConfigureAwait(false), the rest of this method can continue on a thread-pool
            // thread.
            var iconScaling = await _applicationSettingsManager.GetIconScalingAsync().ConfigureAwait(false);
            _originalIconScaling = iconScaling;

            var theme = await _applicationSettingsManager.GetThemeAsync().ConfigureAwait(false);

            var enableThemeToggle = await _featureFlagRepository.IsFeatureEnabledAsync("SolutionCenter/DarkMode");
            
            // The toggle is Hidden, not Collapsed, when the flag is off, so it still takes up
            // layout space.
            ThemeToggleVisibility = enableThemeToggle ?  Visibility.Visible : Visibility.Hidden;

            IconScaling = _originalIconScaling;
            Initialize();
        }

        /// <summary>
        /// Resource text used as a marker in UploadFileName; Save treats a match as a request to
        /// remove the custom background.
        /// </summary>
        private static readonly string DefaultBackground = Resources.ResetToDefault;

        public void ResetBackgroundToDefault()
        {
            UploadFileName = DefaultBackground;
        }

        public void ChooseFile()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            // Limits the picker to bmp, jpeg, jpg and png files; if the dialog is cancelled,
            // UploadFileName keeps its old value.
            dialog.Filter = "(Images)|*.bmp;*.jpeg;*.jpg;*.png";
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                UploadFileName = dialog.FileName;
            }
        }

        public override async Task Save()
        {
            try
            {
                // Scaling is written first, so it is applied even when the background step that
                // follows throws.
                _applicationSettingsManager.SetIconScaling(IconScaling);
                if (UploadFileName == DefaultBackground)
                {
                    await _applicationSettingsManager.RemoveBackgroundAsync().ConfigureAwait(false);
                }
                else if (!string.IsNullOrWhiteSpace(UploadFileName) && File.Exists(UploadFileName))
                {
                    // Resets the display before the upload starts: a zero TimeSpan shows as
                    // "00:00:00" and the speed shows as "0 KB/s".
                    TimeRemaining = TimeSpan.Zero.ToString(@"hh\:mm\:ss");
                    Speed = (0).ToString() + " KB/s";
                    UploadingProgress = 0;
                    Uploading = true;

                    var progress = new Progress<BlobTransferProgressChangedEventArgs>();
                    progress.ProgressChanged += Progress_ProgressChanged;

                    await _applicationSettingsManager.ChangeBackgroundAsync(UploadFileName, progress).ConfigureAwait(false);

                    // Detached after the upload finishes, so late reports no longer reach this
                    // view model.
                    progress.ProgressChanged -= Progress_ProgressChanged;
                }
            }
            finally
            {
                // Clears the busy flag even when the removal or upload throws.
                Uploading = false;
            }
            // Runs only when Save completes without an exception; it drops the pending file so the
            // next Save does not repeat the upload.
            UploadFileName = null;
            Initialize();
        }

        private void Progress_ProgressChanged(object sender, BlobTransferProgressChangedEventArgs e)
        {
            // Marshals onto the WPF dispatcher because the bound properties are changed here; when
            // no dispatcher exists, the report is dropped.
            System.Windows.Application.Current.Dispatcher?.Invoke(() =>
            {
                var now = DateTime.Now;
                // Applies a report only when more than 0.5 seconds have passed since the last one,
                // which limits how often the UI redraws.
                if (now.Subtract(_lastUpdatedUi) > TimeSpan.FromSeconds(0.5))
                {
                    _lastUpdatedUi = now;
                    UploadingProgress = e.ProgressPercentage;
                    BytesSent = e.BytesSent;
                    // A remaining time of 1 h 2 min 3 s displays as "01:02:03".
                    TimeRemaining = e.TimeRemaining.ToString(@"hh\:mm\:ss");
                    // Divides by 1024 and rounds to whole numbers, so a speed of 204800 displays
                    // as "200 KB/s".
                    Speed = (e.Speed / 1024.0).ToString("N0") + " KB/s";
                }
            });
        }

        public override Task Cancel()
        {
            // Discards unsaved edits by restoring the last loaded scaling and dropping the chosen
            // file.
            IconScaling = _originalIconScaling;
            UploadFileName = null;
            Initialize();
            return Task.CompletedTask;
        }
    }
}
