/*
 * View model for editing a list of selected options against a pool of available options, matching
 * options by DisplayName. The constructor builds the pool as the union of all options and the
 * current selections, sorted by name, wraps it in a ListCollectionView and flags the current
 * selections as selected. Picking an option through SelectedAvailableOption moves it from the pool
 * into CurrentSelections, and RemoveSelection returns it to the pool or clears its flag; both set
 * HasEdits and raise SelectionChanged. The file also defines a plain SelectionOption and a
 * comparer that matches options by DisplayName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using Caliburn.Micro;
using PelsaVik.Desktop.Common.Extensions;
using PelsaVik.Desktop.Common.Properties;
using PelsaVik.Client.Common.Validation;

namespace PelsaVik.Desktop.Common.ViewModels.EditSelections
{
    public class EditSelectionsViewModel<T> : PropertyChangedBase where T : class, ISelectionOption
    {
        private BindableCollection<T> _currentSelections;
        /// <summary>
        /// This field is readonly and holds the first pool item from construction; the setter below
        /// compares incoming values against it and never changes it.
        /// </summary>
        private readonly T _selectedAvailableOption;
        private ListCollectionView _availableOptionsListView;
        private readonly IWindowManager _windowManager;
        private bool _hasEdits;
        private bool _isEditing;
        private string _itemName;

        /// <summary>The event to listeners of when the selection has changed</summary>
        public event EventHandler<EventArgs> SelectionChanged;

        public string ItemName
        {
            get => _itemName;
            set
            {
                // Set returns true only on a real change, so AddText is reformatted only when the
                // name actually differs.
                if (Set(ref _itemName, value))
                {
                    AddText = string.Format(Resources.Add_Item, value);
                }
            }
        }

        [ChangeTrackedProperty]
        public BindableCollection<T> CurrentSelections
        {
            get => _currentSelections;
            set
            {
                // Equals compares collection references here, so assigning the same instance does
                // nothing, while any new instance counts as an edit.
                if (Equals(value, _currentSelections))
                {
                    return;
                }

                _currentSelections = value;
                HasEdits = true;
                NotifyOfPropertyChange(() => CurrentSelections);
                OnSelectionChanged();
            }
        }

        private bool _canEdit;
        public bool CanEdit
        {
            get => _canEdit;
            set
            {
                Set(ref _canEdit, value);
            }
        }

        private readonly Visibility _showSelectAllButtons;

        public BindableCollection<T> AvailableOptionsCollection { get; private set; }

        public bool IsEditing
        {
            get => _isEditing;
            set
            {
                Set(ref _isEditing, value);
                // NotEditing is derived from IsEditing, so its change is announced alongside, even
                // when the value did not change.
                NotifyOfPropertyChange(() => NotEditing);
            }
        }

        public bool NotEditing => !IsEditing;

        /// <summary>
        /// Gets the display names of the current selections.
        /// </summary>
        [ChangeTrackedProperty]
        public IEnumerable<string> CurrentSelectionsNameList => CurrentSelections.Select(s => s.DisplayName);

        /// <summary>Gets or sets the available options.</summary>
        public ListCollectionView AvailableOptions
        {
            get => _availableOptionsListView;
            set => Set(ref _availableOptionsListView, value);
        }

        /// <summary>
        /// Gets or sets the selected available option.
        /// Once set, the selected item will be moved to the <see cref="CurrentSelections"/> collection.
        /// </summary>
        public T SelectedAvailableOption
        {
            get => _selectedAvailableOption;
            set
            {
                // A null value is ignored, so clearing the selection moves nothing.
                if (value == null)
                {
                    return;
                }

                if (value.DisplayName == _selectedAvailableOption?.DisplayName)
                {
                    return;
                }

                // The option leaves the pool and joins CurrentSelections; its IsSelected flag is
                // not changed here.
                AvailableOptionsCollection.Remove(value);
                CurrentSelections.Add(value);
                HasEdits = true;
                OnSelectionChanged();
                // Moving the view's current item to the first remaining option keeps a valid
                // current item after the removal.
                AvailableOptions.MoveCurrentToFirst();
                NotifyOfPropertyChange(() => SelectedAvailableOption);
            }
        }

        public string AddText { get; set; }

        /// <summary>The title of the view</summary>
        public string Title { get; }

        /// <summary>Track whether the view model has edits</summary>
        public bool HasEdits
        {
            get => _hasEdits;
            set => Set(ref _hasEdits, value);
        }

        /// <summary>
        /// Gets or sets the add new dialog.  Setting this will allow you to override the dialog used to add a new selection.
        /// </summary>
        /// <value>
        /// The add new dialog.
        /// </value>
        public Screen AddNewDialog { get; set; }

        public EditSelectionsViewModel(string title, string itemName, IEnumerable<T> currentSelections, IEnumerable<T> allOptions, IWindowManager windowManager) : this(title, itemName, currentSelections, allOptions, windowManager, false)
        {
        }

        public EditSelectionsViewModel(string title, string itemName, IEnumerable<T> currentSelections, IEnumerable<T> allOptions, IWindowManager windowManager, bool showSelectAllButtons)
        {
            Title = title;
            _showSelectAllButtons = showSelectAllButtons ? Visibility.Visible : Visibility.Collapsed;
            AddText = string.Format(Resources.Add_Item, itemName);
            this._currentSelections = new BindableCollection<T>(currentSelections);
            // The union with SelectionOptionComparer drops current selections whose DisplayName
            // already appears in allOptions and keeps the allOptions instance. For example,
            // allOptions {A, B} and current {B', C} give a pool of A, B, C, with B taken from
            // allOptions.
            AvailableOptionsCollection = CreateAvailableOptionsCollection(allOptions.Union(currentSelections, new SelectionOptionComparer<T>()));
            _itemName = itemName;
            _windowManager = windowManager;
            // Captured before AvailableOptions is built, this is the first pool item in
            // DisplayName order, or null for an empty pool.
            _selectedAvailableOption = AvailableOptionsCollection.FirstOrDefault();
            AvailableOptions = CreateAvailableOptionsCollectionView();
            IsEditing = false;
            CanEdit = true;
        }

        public void Edit()
        {
            IsEditing = true;
        }

        public void StopEdit()
        {
            IsEditing = false;
        }

        /// <summary>
        /// Removes a selection from the current selections.
        /// </summary>
        public void RemoveSelection(T removedSelection)
        {
            // Matching by DisplayName finds the pool entry even when it is a different instance
            // from removedSelection.
            var availableOption = AvailableOptionsCollection.FirstOrDefault(o => o.DisplayName.Equals(removedSelection.DisplayName));
            if (availableOption == null)
            {
                // An option that is absent from the pool, such as one moved out through
                // SelectedAvailableOption, is added back in sorted order.
                AddAvailableOption(removedSelection);
            }
            else
            {
                availableOption.IsSelected = false;
            }

            removedSelection.IsSelected = false;
            CurrentSelections.Remove(removedSelection);
            HasEdits = true;
            OnSelectionChanged();
        }

        public void AddAvailableOption(T option)
        {
            AvailableOptionsCollection.Add(option);
            // The pool is replaced by a new sorted collection and a new view, so anything holding
            // the old AvailableOptionsCollection or the old view no longer sees later changes.
            var orderedList = AvailableOptionsCollection.ToList().OrderBy(r => r.DisplayName);
            AvailableOptionsCollection = new BindableCollection<T>(orderedList);
            AvailableOptions = CreateAvailableOptionsCollectionView();
        }

        /// <summary>
        /// Removes the option from the collection view and the current selections if it is in the current selections.
        /// </summary>
        /// <param name="deletedOption">The deleted option.</param>
        public void DeleteAvailableOption(T deletedOption)
        {
            // Entries matching by DisplayName are removed from both the pool and the selections;
            // unlike the other edits, this sets no HasEdits and raises no SelectionChanged.
            if (AvailableOptionsCollection.Select(o => o.DisplayName).Contains(deletedOption.DisplayName))
            {
                AvailableOptionsCollection.RemoveAll(o => o.DisplayName == deletedOption.DisplayName);
            }

            if (_currentSelections.Select(o => o.DisplayName).Contains(deletedOption.DisplayName))
            {
                _currentSelections.RemoveAll(o => o.DisplayName == deletedOption.DisplayName);
            }
        }

        /// <summary> Start the Add New dialog for adding an item to the Available Options collection</summary>
        public async Task AddNew()
        {
            // A caller-supplied AddNewDialog takes precedence; otherwise a default dialog receives
            // this view model and the select-all button visibility. Editing mode ends after the
            // dialog closes.
            await _windowManager.ShowDialogAsync(AddNewDialog ?? new AddNewSelectionViewModel<T>(this, _showSelectAllButtons));
            IsEditing = false;
        }

        private BindableCollection<T> CreateAvailableOptionsCollection(IEnumerable<T> allOptions)
        {
            return new BindableCollection<T>(allOptions.OrderBy(o => o.DisplayName));
        }

        private ListCollectionView CreateAvailableOptionsCollectionView()
        {
            // CollectionViewSource produces a ListCollectionView for a list source, and any other
            // view type is rejected.
            var viewSource = new CollectionViewSource { Source = AvailableOptionsCollection };
            if (viewSource.View is not ListCollectionView listView)
            {
                throw new InvalidOperationException("The CollectionViewSource is not of the expected type.");
            }
            // Both the selection instance and its same-named pool entry are flagged, because the
            // pool may hold a different instance with that name.
            foreach (var item in _currentSelections)
            {
                item.IsSelected = true;
                var match = AvailableOptionsCollection.FirstOrDefault(o => o.DisplayName.Equals(item.DisplayName));
                if (match != null)
                {
                    match.IsSelected = true;
                }
            }

            // Live sorting is enabled on the view, while the order itself comes from the pool,
            // which is built sorted by DisplayName.
            listView.IsLiveSorting = true;
            ((System.Collections.Specialized.INotifyCollectionChanged)listView).CollectionChanged += (s, e) =>
            {
                // Only removals matter here: when one leaves no current item, for example after
                // the current option moved into the selections, the first remaining item becomes
                // current.
                if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                {
                    return;
                }

                if (listView.CurrentItem == null)
                {
                    listView.MoveCurrentToFirst();
                }
            };

            return listView;
        }

        private void OnSelectionChanged()
        {
            SelectionChanged?.Invoke(this, new EventArgs());
        }
    }

    public class SelectionOption : PropertyChangedBase, ISelectionOption
    {
        private bool _isSelected;

        public SelectionOption(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; }

        public bool IsSelected
        {
            get => _isSelected;
            set => Set(ref _isSelected, value);
        }
    }

    public class SelectionOptionComparer<T> : IEqualityComparer<T> where T : ISelectionOption
    {
        public bool Equals(T x, T y)
        {
            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (ReferenceEquals(x, null) ||
                ReferenceEquals(y, null))
            {
                return false;
            }

            // Two options are equal when their DisplayName strings match by ordinal,
            // case-sensitive comparison, and two nulls are equal through the reference check
            // above.
            return x.DisplayName == y.DisplayName;
        }

        public int GetHashCode(T obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return 0;
            }

            // The hash comes from DisplayName only, which keeps it consistent with Equals; a null
            // name hashes to 0.
            return obj.DisplayName?.GetHashCode() ?? 0;
        }
    }
}
