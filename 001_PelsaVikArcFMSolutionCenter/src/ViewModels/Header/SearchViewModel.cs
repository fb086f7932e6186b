/*
 * Drives a single shared header search box that forwards its text to whichever solution center
 * pane is active, provided that pane implements ISearchProvider. ActiveItem swaps the target pane,
 * restores its current search text, shows or hides the box and decides whether typing alone
 * triggers a search. The same instance also serves as the Ctrl+F command, which moves keyboard
 * focus into the box while it is shown.
 */
using Caliburn.Micro;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Properties;
using PelsaVik.ArcFMSolutionCenter.Services;
using PelsaVik.ArcFMSolutionCenter.Views.Header;
using PelsaVik.Client.Common.Notifications;
using PelsaVik.Desktop.Common;
using PelsaVik.Desktop.Common.Composition;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Services;
using PelsaVik.Desktop.Common.ViewModels.Notifications;
using PelsaVik.WindowsPresentation.Controls;

namespace PelsaVik.ArcFMSolutionCenter.ViewModels.Header
{
    /// <summary>
    /// Shared creation policy means every import of these three contracts receives this one
    /// instance.
    /// </summary>
    [Export(typeof(IRightHeaderItem))]
    [Export(typeof(SearchViewModel))]
    [Name(nameof(SearchViewModel))]
    [Order(before: nameof(TenantSwitchViewModel))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(ISearchManager))]
    public class SearchViewModel : Screen, IRightHeaderItem, ICommand, ISearchManager
    {
        private readonly INotificationService _notifications;

        #region Constructor

        [ImportingConstructor]
        public SearchViewModel(IInputManager inputManager, INotificationService notifications, IEventAggregator events)
        {
            _notifications = notifications;

            // Ctrl+F runs Execute on this object, which focuses the box only while CanExecute,
            // that is ShowSearch, is true.
            inputManager.SetGlobalShortcut(new KeyGesture(Key.F, ModifierKeys.Control), this);

            events.SubscribeOnPublishedThread(this);
        }

        protected override void OnViewLoaded(object view)
        {
            _view = view as SearchView;

            base.OnViewLoaded(view);
        }

        #endregion

        #region IRightHeaderItem

        private bool _showSearch;

        public bool ShowSearch
        {
            get { return _showSearch; }
            set
            {
                Set(ref _showSearch, value);
                // Raising CanExecuteChanged makes the shortcut re-query CanExecute after the
                // visibility changes.
                CanExecuteChanged?.Invoke(this, new EventArgs());
                NotifyOfPropertyChange();
            }
        }

        private bool _searchHasFocus;
        private string _searchText;
        private ISearchProvider _currentSearch;

        public bool SearchHasFocus
        {
            get => _searchHasFocus;
            set
            {
                Set(ref _searchHasFocus, value);

                // Logical focus is set at once, while keyboard focus is queued at Render priority
                // on the current dispatcher so that it runs after higher-priority queued work.
                if (value)
                {
                    var searchBox = _view.SearchBox;
                    FocusManager.SetFocusedElement(Application.Current.MainWindow, searchBox);

                    System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                        new Action(() => { Keyboard.Focus(searchBox); }),
                        System.Windows.Threading.DispatcherPriority.Render
                    );
                }
            }
        }

        public void ClearSearch()
        {
            // With search-on-change enabled and text present, the provider first receives
            // SearchOn(null) from the setter and then ClearSearch.
            SearchText = null;
            _currentSearch?.ClearSearch();
        }

        public void SearchBoxKeyDown(KeyEventArgs keyArgs)
        {
            // Escape is consumed only when there is text to clear; on an empty box it stays
            // unhandled.
            if (keyArgs.Key == Key.Escape && !string.IsNullOrEmpty(SearchText))
            {
                keyArgs.Handled = true;
                ClearSearch();
            }
        }

        public bool CanPerformSearch => !string.IsNullOrWhiteSpace(SearchText);
        public bool CanSearchBox => true;

        public void PerformSearch()
        {
            // Whitespace-only text such as "  " is ignored, matching CanPerformSearch.
            if (string.IsNullOrWhiteSpace(SearchText)) return;

            try
            {
                _currentSearch?.SearchOn(SearchText);
            }
            catch (Exception ex)
            {
                // Provider failures become error notifications instead of propagating to the
                // caller.
                _notifications.AddMessage(new ErrorNotificationViewModel(ex, nameof(PerformSearch)), true);
            }
        }

        #endregion

        public string SearchText
        {
            get => _searchText;
            set
            {
                // The provider is queried only when the value actually changed and the pane asked
                // for search on text change, while CanPerformSearch is refreshed on every
                // assignment.
                if (Set(ref _searchText, value) && _searchOnChange)
                {
                    _currentSearch?.SearchOn(SearchText);
                }
                NotifyOfPropertyChange(() => CanPerformSearch);
            }
        }

        private SearchView _view;
        private bool _searchOnChange;
        private ISolutionCenterPaneViewModel _currentSolutionCenterPane;

        public void ActiveItem(ISolutionCenterPaneViewModel panel)
        {
            // The previous pane is unsubscribed so its CurrentSearch changes no longer reach this
            // box.
            if (_currentSolutionCenterPane != null)
            {
                _currentSolutionCenterPane.PropertyChanged -= Panel_PropertyChanged;
            }
            _currentSolutionCenterPane = panel;

            _currentSearch = panel as ISearchProvider;

            // Writing the backing field bypasses the setter, so restoring the pane's text does not
            // re-run its search; the notification below updates the box.
            _searchText = _currentSearch?.CurrentSearch;

            if (panel != null)
                panel.PropertyChanged += Panel_PropertyChanged;

            NotifyOfPropertyChange(() => SearchText);
            ShowSearch = _currentSearch != null;
            if (ShowSearch)
            {
                // Focus is taken only when the restored text is non-blank, e.g. a pane holding
                // "pole" receives focus while one holding "" does not.
                if (!string.IsNullOrWhiteSpace(SearchText))
                {
                    SearchHasFocus = true;
                } else
                {
                    SearchHasFocus = false;
                }
            }
            else
            {
                SearchHasFocus = false;
            }

            // A null provider leaves search-on-change at true.
            _searchOnChange = _currentSearch?.SearchOnTextChange ?? true;
        }

        private void Panel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ISearchProvider.CurrentSearch))
            {
                // Pushing the pane's CurrentSearch through the setter keeps the box in sync, and
                // with search-on-change enabled a differing value is sent back to the provider via
                // SearchOn.
                SearchText = _currentSearch.CurrentSearch;
            }
        }

        #region ICommand

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => ShowSearch;

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                SearchHasFocus = true;
            }
        }
        #endregion
    }
}
