using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// A custom control that shows the selected item together with its neighbours.
    /// </summary>
    public class Spinner : SpinnerBase
    {
        /// <summary>
        /// <see cref="ItemsTemplate"/> dependency property definition
        /// </summary>
        public static readonly DependencyProperty ItemsTemplateProperty = DependencyProperty.Register(
            nameof(ItemsTemplate),
            typeof(DataTemplate),
            typeof(Spinner),
            new PropertyMetadata(default(DataTemplate)));

        /// <summary>
        /// The items represented by this Spinner
        /// </summary>
        /// <remarks>This functions as our source collection</remarks>
        private IList<object> _spinnerItemsList = new List<object>();

        // Presenters
        private Grid _layoutRoot;
        private ContentPresenter _previewAbove;
        private ContentPresenter _adjacentAbove;
        private ContentPresenter _selected;
        private ContentPresenter _adjacentBelow;
        private ContentPresenter _previewBelow;

        // Focus management
        private IInputElement _previousFocusedElement;

        // Buttons
        private Button _upButton;
        private Button _downButton;

        /// <summary>
        /// <c>DataTemplate</c> to use when formatting spinner elements.
        /// </summary>
        public DataTemplate ItemsTemplate
        {
            get => (DataTemplate)GetValue(ItemsTemplateProperty);
            set => SetValue(ItemsTemplateProperty, value);
        }

        #region Event Handlers

        /// <summary>
        /// Event that indicates that the spinner has reached the end of its items collection.
        /// </summary>
        /// <remarks>This event is only raised when <see cref="SpinnerBase.LoopCollection"/> is enabled.</remarks>
        public event EventHandler<LoopedPastEndEventArgs> LoopedPastEnd;

        /// <summary>
        /// Event that indicates that the spinner has been activated, i.e., its items should have a new selection.
        /// </summary>
        public event EventHandler<SpinnerSpunEventArgs> SpinnerTurned;

        /// <summary>
        /// Event that indicates that the mouse has left-clicked on whatever <see cref="SpinnerBase.SelectedItem"/> is.
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> MouseUpOnSelected;

        #endregion

        /// <summary>
        /// Static Constructor Initialization
        /// </summary>
        static Spinner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Spinner), new FrameworkPropertyMetadata(typeof(Spinner)));
        }

        #region Overrides

        /// <summary>
        /// Called after a call to OnApplyTemplate, so called during OnItemsChange.
        /// </summary>
        public override void OnApplyTemplate()
        {
            _layoutRoot = (Grid)GetTemplateChild("PART_LayoutRoot");
            _previewAbove = (ContentPresenter)GetTemplateChild("PART_PreviewAbove");
            _adjacentAbove = (ContentPresenter)GetTemplateChild("PART_AdjacentAbove");
            _selected = (ContentPresenter)GetTemplateChild("PART_Selected");
            _adjacentBelow = (ContentPresenter)GetTemplateChild("PART_AdjacentBelow");
            _previewBelow = (ContentPresenter)GetTemplateChild("PART_PreviewBelow");

            _upButton = (Button)GetTemplateChild("PART_UpButton");
            _downButton = (Button)GetTemplateChild("PART_DownButton");

            // Each handler is removed before it is added, so reapplying the template adds none
            // twice.
            Unloaded -= OnUnloaded;
            Unloaded += OnUnloaded;
            Loaded -= OnLoaded;
            Loaded += OnLoaded;

            // Fills the presenters right away so the control shows items before Loaded fires.
            UpdateSpinnerItems();

            // The above still needs to be populated for the inverse properties to work correctly. 
            base.OnApplyTemplate();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e) => UnsubscribeToChildControlEvents();

        private void OnLoaded(object sender,
            RoutedEventArgs e)
        {
            // Loaded can follow an Unloaded that removed the child handlers, so they are added
            // back here.
            UpdateSpinnerItems();
            SubscribeToChildControlEvents();
        }

        /// <summary>
        /// Subscribe to child control's events.
        /// </summary>
        private void SubscribeToChildControlEvents()
        {
            MouseEnter += SpinnerMouseEnter;
            MouseLeave += SpinnerMouseLeave;

            if (_upButton != null)
                _upButton.Click += UpButtonClick;

            if (_downButton != null)
                _downButton.Click += DownButtonClick;

            if (_previewAbove != null)
                _previewAbove.MouseUp += TextBlockOnMouseUp;

            if (_adjacentAbove != null)
                _adjacentAbove.MouseUp += TextBlockOnMouseUp;

            if (_adjacentBelow != null)
                _adjacentBelow.MouseUp += TextBlockOnMouseUp;

            if (_previewBelow != null)
                _previewBelow.MouseUp += TextBlockOnMouseUp;

            if (_selected != null)
                _selected.MouseUp += TextBlockOnMouseUp;

            if (_layoutRoot != null)
            {
                _layoutRoot.MouseWheel += LayoutRootOnMouseWheel;
                _layoutRoot.KeyDown += LayoutRootOnKeyDown;
            }
        }

        private void TextBlockOnMouseUp(object sender,
            MouseButtonEventArgs e)
        {
            // Clicking a neighbour spins by its offset from the centre, so the clicked item
            // becomes selected in one step.
            if (Equals(sender, _previewAbove))
                SafeAdjustSelected(-2);
            else if (Equals(sender, _adjacentAbove))
                SafeAdjustSelected(-1);
            else if (Equals(sender, _adjacentBelow))
                SafeAdjustSelected(1);
            else if (Equals(sender, _previewBelow))
                SafeAdjustSelected(2);
            else if (Equals(sender, _selected))
                MouseUpOnSelected?.Invoke(this, e);
        }

        /// <summary>
        /// Unsubscribe to child control's events.
        /// </summary>
        private void UnsubscribeToChildControlEvents()
        {
            MouseEnter -= SpinnerMouseEnter;
            MouseLeave -= SpinnerMouseLeave;

            if (_upButton != null)
                _upButton.Click -= UpButtonClick;

            if (_downButton != null)
                _downButton.Click -= DownButtonClick;

            if (_previewAbove != null)
                _previewAbove.MouseUp -= TextBlockOnMouseUp;

            if (_adjacentAbove != null)
                _adjacentAbove.MouseUp -= TextBlockOnMouseUp;

            if (_adjacentBelow != null)
                _adjacentBelow.MouseUp -= TextBlockOnMouseUp;

            if (_previewBelow != null)
                _previewBelow.MouseUp -= TextBlockOnMouseUp;

            if (_selected != null)
                _selected.MouseUp -= TextBlockOnMouseUp;

            if (_layoutRoot != null)
            {
                _layoutRoot.MouseWheel -= LayoutRootOnMouseWheel;
                _layoutRoot.KeyDown -= LayoutRootOnKeyDown;
            }
        }

        #endregion

        #region Controls

        /// <summary>
        /// Spins the control up by one.
        /// </summary>
        private void UpButtonClick(object sender, RoutedEventArgs e)
        {
            SafeAdjustSelected(-1);
        }

        /// <summary>
        /// Spins the control down by one.
        /// </summary>
        private void DownButtonClick(object sender, RoutedEventArgs e)
        {
            SafeAdjustSelected(1);
        }

        private void SpinnerMouseLeave(object sender,
            MouseEventArgs e)
        {
            if (_previousFocusedElement != null)
            {
                Keyboard.Focus(_previousFocusedElement);
                _previousFocusedElement = null;
            }
        }

        private void SpinnerMouseEnter(object sender,
            MouseEventArgs e)
        {
            // Focus is taken while the pointer is over the control so arrow keys reach the layout
            // root, and handed back on leave.
            _previousFocusedElement = Keyboard.FocusedElement;
            _layoutRoot?.Focus();
        }

        private void LayoutRootOnKeyDown(object sender,
            KeyEventArgs args)
        {
            if (args.Key == Key.Up)
            {
                // Marking the key handled keeps Up and Down from also moving focus or scrolling a
                // parent.
                args.Handled = true;
                SafeAdjustSelected(-1);
            }
            else if (args.Key == Key.Down)
            {
                args.Handled = true;
                SafeAdjustSelected(1);
            }
        }

        /// <inheritdoc />
        internal override void OnItemsChanged()
        {
            // A list passed in is used directly, so later changes to it are seen by index lookups;
            // other sequences are copied once, and null becomes an empty list.
            _spinnerItemsList = SpinnerItems as IList<object> ??
                                new List<object>(SpinnerItems?.Cast<object>() ?? Array.Empty<object>());

            // A selection already set is kept even when it is not in the new items; the display
            // then centres on index 0.
            if (SelectedItem == null)
                SelectedItem = _spinnerItemsList.FirstOrDefault();

            UpdateSpinnerItems();
        }

        /// <summary>
        /// Passes on mouse wheel events by calling <see cref="SafeAdjustSelected"/> with a step of one in the wheel's direction. 
        /// </summary>
        /// <remarks>Positive mouse wheel deltas move up the list, i.e delta -1 (down the list).</remarks>
        private void LayoutRootOnMouseWheel(object sender,
            MouseWheelEventArgs args)
        {
            // A zero delta counts as a downward step.
            if (args.Delta > 0)
                SafeAdjustSelected(-1);
            else
                SafeAdjustSelected(1);
        }

        /// <summary>
        /// Takes a delta and changes the selected item.
        /// </summary>
        /// <remarks>The delta parameter represents the new position of the "selected" item. </remarks>
        internal void SafeAdjustSelected(int delta)
        {
            if (delta == 0)
                return;

            // On first delta we are at -1, and we need to go to 0
            var currentIndex = _spinnerItemsList.IndexOf(SelectedItem);
            // An item that is not in the list, or no selection at all, counts as index 0, so the
            // first step moves relative to the first item.
            currentIndex = currentIndex == -1 ? 0
                : currentIndex;

            var expectedIndex = currentIndex + delta;

            // Without looping the index may leave the list; the bounds check below then drops the
            // step with no change and no event.
            expectedIndex = LoopCollection ? LoopToInBoundsIndex(expectedIndex, true) : expectedIndex;

            if (WithinArrayBounds(expectedIndex))
            {
                // SelectedItem is set before SpinnerTurned fires, so handlers already read the new
                // item.
                SelectedItem = _spinnerItemsList[expectedIndex];
                SpinnerTurned?.Invoke(this, new SpinnerSpunEventArgs(expectedIndex, delta));
                UpdateSpinnerItems();
            }
        }

        #endregion

        /// <inheritdoc />
        internal override void UpdateSpinnerItems()
        {
            // With duplicates the first match sets the centre, so the display can differ from the
            // position a later spin starts from only if that order changes.
            var currentIndex = _spinnerItemsList?.IndexOf(SelectedItem) ?? 0;
            currentIndex = currentIndex == -1 ? 0
                : currentIndex;

            // The five presenters show offsets -2 to 2 from the selected index; these are the same
            // offsets clicks pass to SafeAdjustSelected.
            UpdateItem(_previewAbove, currentIndex, -2);
            UpdateItem(_adjacentAbove, currentIndex, -1);
            UpdateItem(_selected, currentIndex, 0);
            UpdateItem(_adjacentBelow, currentIndex, 1);
            UpdateItem(_previewBelow, currentIndex, 2);
        }

        private void UpdateItem(ContentPresenter contentPresenter, int currentIndex, int deltaFromCenter)
        {
            if (contentPresenter is null) return;

            contentPresenter.DataContext = GetSpinnerItem(currentIndex + deltaFromCenter);
            // Hidden rather than Collapsed keeps the five rows in place when a neighbour is
            // missing near an end.
            contentPresenter.Visibility = contentPresenter.DataContext == null ? Visibility.Hidden : Visibility.Visible;
        }


        /// <summary>
        /// Gets the item at the designated index.
        /// </summary>
        /// <param name="index">The index to retrieve.</param>
        /// <param name="fireLoopEvent">Whether to fire a <see cref="LoopedPastEnd"/> event, if the index requires it.</param>
        private object GetSpinnerItem(int index,
            bool fireLoopEvent = false)
        {
            // An empty list shows an empty string in the centre, while an out-of-range neighbour
            // yields null and is hidden by UpdateItem.
            if (_spinnerItemsList == null || !_spinnerItemsList.Any())
                return string.Empty;

            var value = WithinArrayBounds(index) ? _spinnerItemsList[index] : GetOutOfBoundsValue(index, fireLoopEvent);

            // Without a template the presenter gets a display string; with one it gets the raw
            // item, so the template binds to the item's own members.
            return ItemsTemplate is null ? ToFormattedString(value) : value;
        }

        /// <summary>
        /// Gets a value out of bounds of the array.
        /// </summary>
        private object GetOutOfBoundsValue(int index,
            bool fireLoopEvent)
        {
            // Looping maps the index back into range without firing LoopedPastEnd; without looping
            // the missing neighbour is null.
            return !LoopCollection ? null : _spinnerItemsList[LoopToInBoundsIndex(index, fireLoopEvent)];
        }

        /// <summary>
        /// Takes an object and returns a formatted value for display.
        /// </summary>
        /// <remarks>If <see cref="SpinnerItems"/> is a collection of complex objects, it returns the result of <see cref="DependencyProperty"/> <see cref="DisplayMemberPath"/>. If not, <see cref="string.ToString"/> is called on the object. <see cref="StringFormat"/> is applied if possible.</remarks> 
        internal string ToFormattedString(object spinnerItem)
        {
            // The property is read by reflection on the item's runtime type; if it does not exist
            // the value becomes null and the item shows as null text.
            if (!string.IsNullOrEmpty(DisplayMemberPath))
                spinnerItem = spinnerItem?.GetType()?.GetProperty(DisplayMemberPath)?.GetValue(spinnerItem);

            //Note, we check string.Empty here, to be able to display 0 - 9
            if (!string.IsNullOrEmpty(StringFormat) && spinnerItem is IFormattable formattable)
                return formattable.ToString(StringFormat, null);

            return spinnerItem?.ToString();
        }

        /// <summary>
        /// Takes an arbitrary <paramref name="index"/> and returns a valid one inside the bounds of the source collection.
        /// </summary>
        /// <param name="index">The value to loop through.</param>
        /// <param name="fireLoopEvent">Whether to fire <see cref="LoopedPastEnd"/>.</param>
        private int LoopToInBoundsIndex(int index,
            bool fireLoopEvent)
        {
            // With no items there is nothing to wrap onto and a modulo by zero would throw, so the
            // index comes back unchanged and the later bounds check rejects it.
            if (_spinnerItemsList == null || !_spinnerItemsList.Any())
                return index;

            // Floor division counts how many whole lengths the index passed, so -1 over 5 items
            // gives -1 where integer division would give 0; 7 over 5 gives 1. The sign tells which
            // end was crossed.
            var differenceInLists = (int)Math.Floor((double)index / _spinnerItemsList.Count);
            // The C# remainder keeps the sign of the index, so the count is added back before the
            // second modulo: -1 over 5 items gives (-1 + 5) % 5 = 4, and 7 gives 2.
            var expectedIndex = (index % _spinnerItemsList.Count + _spinnerItemsList.Count) % _spinnerItemsList.Count;

            // Only index changes from an actual spin pass true here; neighbour lookups for display
            // pass false, so the event follows user moves and not redraws.
            if (fireLoopEvent && differenceInLists != 0)
                LoopedPastEnd?.Invoke(this, new LoopedPastEndEventArgs(differenceInLists));

            return expectedIndex;
        }

        /// <summary>
        /// Checks that index is in bounds of the collection
        /// </summary>
        private bool WithinArrayBounds(int index)
        {
            if (index < 0) return false;
            return index < (_spinnerItemsList?.Count ?? 0);
        }
    }
}
