/*
 * Exercises the validation helpers on a small view model. Item wires a
 * ValidationWithChangeTracking to itself and starts change tracking in its constructor, so the
 * starting values form the baseline. It forwards HasErrors, GetErrors and ErrorsChanged to that
 * object and raises PropertyChanged from each setter, which is how validation follows the
 * properties. One test checks data-annotation errors and changes against the baseline; the other
 * checks that ViewModelAggregator rolls up errors and changes only from connected view models.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using PelsaVik.Client.Common.Validation;
using PelsaVik.Client.Common.Validation.Aggregation;
using Xunit;

namespace PelsaVik.Desktop.Tests
{
    public class ClientCommonValidationTests
    {
        private class Item : INotifyPropertyChanged, INotifyDataErrorInfo
        {
            private string _title = "first";
            private int _count;

            public Item()
            {
                Validation = new ValidationWithChangeTracking<Item>(this);
                // Tracking starts after the fields hold their initial values, so "first" and 0 are
                // the baseline that HasChanges compares against.
                Validation.InitChangesTracking();
            }

            public ValidationWithChangeTracking<Item> Validation { get; }

            [Required]
            public string Title
            {
                get => _title;
                // Raising PropertyChanged after the field is stored lets validation re-check the
                // new value.
                set { _title = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Title))); }
            }

            /// <summary>
            /// Only marked properties count toward HasChanges; Title carries no such mark.
            /// </summary>
            [ChangeTrackedProperty]
            public int Count
            {
                get => _count;
                set { _count = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Count))); }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            public bool HasErrors => Validation.HasErrors;

            public System.Collections.IEnumerable GetErrors(string propertyName) => Validation.GetErrors(propertyName);

            public event System.EventHandler<DataErrorsChangedEventArgs> ErrorsChanged
            {
                // The event is forwarded, so handlers attach to the validation object's own event.
                add => Validation.ErrorsChanged += value;
                remove => Validation.ErrorsChanged -= value;
            }
        }

        [Fact]
        public void Validation_follows_the_properties_and_tracks_changes_against_the_baseline()
        {
            var item = new Item();
            var changed = new List<string>();
            item.Validation.ErrorsChanged += (s, e) => changed.Add(e.PropertyName);

            item.Title = "";
            Assert.False(item.Validation.IsValid);
            Assert.Single(item.Validation.GetErrors(nameof(Item.Title)).Cast<string>());
            item.Title = "second";
            Assert.True(item.Validation.IsValid);
            Assert.Empty(item.Validation.GetErrors(null).Cast<string>());
            // One ErrorsChanged is raised when Title becomes invalid and one when it becomes valid
            // again.
            Assert.Equal(new[] { "Title", "Title" }, changed);

            item.Count = 3;
            Assert.True(item.Validation.HasChanges());
            item.Count = 0;
            // Returning Count to its baseline of 0 clears the change, so changes are compared by
            // value, not counted as edits.
            Assert.False(item.Validation.HasChanges());
        }

        [Fact]
        public void ViewModelAggregator_rolls_up_connected_view_models_only()
        {
            var aggregator = new ViewModelAggregator();
            var first = new Item();
            var second = new Item();
            aggregator.Connect(first);
            aggregator.Connect(second);
            var errorEvents = 0;
            aggregator.Errors.ErrorsChanged += (s, e) => errorEvents++;

            // A null Title breaks Required, and Count 1 differs from the baseline of 0, so second
            // adds both an error and a change.
            second.Title = null;
            second.Count = 1;
            Assert.True(aggregator.Errors.HasErrors);
            Assert.True(aggregator.Changes.HasChanges);
            // Only one rolled-up error event arrives, for the single property that became invalid.
            Assert.Equal(1, errorEvents);

            aggregator.Disconnect(second);
            // Disconnecting drops second's error and change, and first has neither, so both
            // roll-ups return to false.
            Assert.False(aggregator.Errors.HasErrors);
            Assert.False(aggregator.Changes.HasChanges);
        }
    }
}
