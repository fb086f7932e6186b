/*
 * Main window view model, exported as the shell. It persists window placement through the blob
 * cache and sets its title and title colour from the production status. It follows the
 * SolutionCenter region so the window title tracks the active plugin. When the view loads, it
 * starts modules, makes its window the application's main window and applies any theme stored by
 * SetShellTheme.
 */
using Akavache;
using Caliburn.Micro;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Services;
using PelsaVik.WindowsPresentation;
using PelsaVik.WindowsPresentation.Controls;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using PelsaVik.Desktop.Common;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels
{
    [Export(typeof(IShell))]
    public sealed class ShellViewModel : PersistingWindow, IShell
    {
        private readonly IModuleManager _moduleManager;
        private readonly IStageManager _stageManager;
        private Brush _titleColor;
        private Theme _theme;
        private readonly SolutionCenterViewModel _solutionCenterViewModel;
        private readonly string _applicationTitle;



        [ImportingConstructor]
        public ShellViewModel(IBlobCache blobCache, IStageManager stageManager, IModuleManager moduleManager,
            IEventAggregator events, IProductionStatus status, IProductInformation productInformation,IRegionManager regionManager)
            : base(blobCache, BlobCacheKeys.WindowLocationKey, BlobCacheKeys.DisplayInfoKey)
        {
            _applicationTitle = productInformation.ApplicationName;
            _stageManager = stageManager;
            _moduleManager = moduleManager;

            // Green is the default; only production with the PelsaVik or tenant flag turns the
            // title red. Production without either flag keeps green and the plain name.
            TitleColor = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF3DCD58");

            if (status.IsProduction)
            {
                if (status.IsPelsaVik || status.IsProductionTenant)
                {
                    TitleColor = Brushes.Red;
                    _applicationTitle += " WARNING YOU ARE IN PRODUCTION!!!";
                }
            }
            else
                _applicationTitle += " (Develop)";

            DisplayName = _applicationTitle;

            // The cast throws InvalidCastException if the "SolutionCenter" region is another type.
            _solutionCenterViewModel = (SolutionCenterViewModel)regionManager.GetRegion("SolutionCenter");

            _solutionCenterViewModel.PropertyChanged += _solutionCenterViewModel_PropertyChanged;
        }

        private void _solutionCenterViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                // While a plugin is visible, the title shows the active item's header text,
                // falling back to the header's ToString. When the plugin area collapses, the title
                // goes back to the application title. Other visibility values leave the title as
                // it is.
                if (e.PropertyName == "ActiveItem")
                {
                    if (_solutionCenterViewModel.ActivePluginVisibility == Visibility.Visible)
                        DisplayName = _solutionCenterViewModel.ActiveItem?.Header?.Text ?? _solutionCenterViewModel.ActiveItem?.Header.ToString();
                    else if (_solutionCenterViewModel.ActivePluginVisibility == Visibility.Collapsed)
                    {
                        DisplayName = _applicationTitle;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors go only to debug output and are not rethrown to the region's event
                // raiser.
                Debug.WriteLine($"Error in _solutionCenterViewModel_PropertyChanged: {ex}");
            }
        
        }

        public BindableCollection<WindowStage> Stages => _stageManager.Stages;

        protected override void OnViewLoaded(object view)
        {
            // Modules initialise before the base load handling, and ShellLoaded runs after it.
            // MainWindow must be set before the theme step, because the theme is applied to that
            // window.
            _moduleManager.Initialize();
            base.OnViewLoaded(view);
            _moduleManager.ShellLoaded(this);
            Application.Current.MainWindow = GetView() as Window;

            if (_theme != null)
                ThemingManager.ApplyTheme(Application.Current.MainWindow as DispatcherObject, _theme);
        }

        public void SetShellTheme(Theme theme)
        {
            // A null theme keeps the previous one; this class applies the stored theme only in
            // OnViewLoaded.
            if (theme != null)
                _theme = theme;
        }

        public Brush TitleColor
        {
            get => _titleColor;
            set => Set(ref _titleColor, value);
        }

        public object SolutionCenterViewModel => _solutionCenterViewModel;
    }
}
