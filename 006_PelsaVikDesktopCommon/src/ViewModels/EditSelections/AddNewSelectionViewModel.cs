/*
 * A dialog model for checking options in an EditSelectionsViewModel's AvailableOptionsCollection
 * and then committing or discarding them against its CurrentSelections. Apply compares the checked
 * display names with the committed ones and replaces CurrentSelections only when they differ.
 * Cancel rebuilds every IsSelected flag from CurrentSelections. OnDeactivateAsync calls Cancel, so
 * any close resyncs the flags; after Apply they already match the new selections. SelectionCount
 * changes only through the constructor and Checked, so SelectAll and ClearSelection leave it stale
 * until Checked runs.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Caliburn.Micro;
using PelsaVik.Desktop.Common.Properties;

namespace PelsaVik.Desktop.Common.ViewModels.EditSelections
{
    public class AddNewSelectionViewModel<T> : Screen where T : class, ISelectionOption
    {
        private int _selectionCount;

        public EditSelectionsViewModel<T> EditSelectionsViewModel { get; }

        public Visibility ShowSelectAllButtons { get; }

        public int SelectionCount
        {
            get => _selectionCount;
            set
            {
                // SelectionCountString is derived from this value, so it has to be re-announced
                // whenever the count is set.
                Set(ref _selectionCount, value);
                NotifyOfPropertyChange(() => SelectionCountString);
            }
        }

        public string SelectionCountString => string.Format(Resources.Label_Selected, SelectionCount);

        public string SelectionLabel { get; }

        public AddNewSelectionViewModel(
            EditSelectionsViewModel<T> editSelectionsViewModel)
            : this(editSelectionsViewModel, Visibility.Collapsed)
        {
        }

        public AddNewSelectionViewModel(
            EditSelectionsViewModel<T> editSelectionsViewModel,
            Visibility showSelectAllButtons)
        {
            EditSelectionsViewModel = editSelectionsViewModel;
            ShowSelectAllButtons = showSelectAllButtons;
            // The first count comes from the committed selections, not from the checked flags,
            // which may differ until Checked runs.
            SelectionCount = EditSelectionsViewModel.CurrentSelections.Count;
        }

        public virtual void Apply()
        {
            var currentSelections = EditSelectionsViewModel.CurrentSelections
                .Select(s => s.DisplayName);

            var newlySelectedNames = EditSelectionsViewModel.AvailableOptionsCollection
                .Where(item => item.IsSelected)
                .Select(i => i.DisplayName);

            // Except works on sets of names. With current {A,B} and checked {B,C}, removed is {A}
            // and added is {C}. A change in order alone, or duplicate names, counts as no change.
            var removed = currentSelections.Except(newlySelectedNames);
            var added = newlySelectedNames.Except(currentSelections);

            var isSelectionsChanged = removed.Any() || added.Any();

            if (isSelectionsChanged)
            {
                // The collection is replaced rather than edited in place, so bindings to
                // CurrentSelections see a new reference.
                EditSelectionsViewModel.CurrentSelections =
                    new BindableCollection<T>(
                        EditSelectionsViewModel.AvailableOptionsCollection.Where(item => item.IsSelected));
            }
            
            TryCloseAsync(true);
        }

        public virtual void Cancel()
        {
            foreach (var item in EditSelectionsViewModel.AvailableOptionsCollection)
            {
                // Flags are matched to committed items by DisplayName, not by reference, so two
                // options that share a name get the same state.
                item.IsSelected =
                    EditSelectionsViewModel.CurrentSelections.Any(current =>
                        current.DisplayName.Equals(item.DisplayName));
            }

            TryCloseAsync();
        }

        public void Checked()
        {
            // Each call recounts the whole collection instead of tracking single toggles.
            SelectionCount = EditSelectionsViewModel.AvailableOptionsCollection
                .Count(item => item.IsSelected);
        }

        protected override async Task OnDeactivateAsync(bool close, CancellationToken cancellationToken)
        {
            // Cancel runs on every deactivation, including the close triggered by Apply.
            Cancel();
            await base.OnDeactivateAsync(close, cancellationToken);
        }

        public void SelectAll()
        {
            // Only the flags change here; SelectionCount stays as it was.
            EditSelectionsViewModel.AvailableOptionsCollection.ToList()
                .ForEach(item =>
                {
                    item.IsSelected = true;
                });
        }

        public void ClearSelection()
        {
            EditSelectionsViewModel.AvailableOptionsCollection.ToList()
                .ForEach(item =>
                {
                    item.IsSelected = false;
                });
        }
    }
}
