/*
 * Hosts positioned items on a WPF Canvas and keeps each item's view in step with its Position
 * model, while handling selection, keyboard nudging, deletion and z-order changes. Assigning
 * ChildItems hooks the collection's add, remove and reset notifications so that views join or
 * leave Children, and it watches each item's PropertyChanged so that a new Position moves the view
 * through MoveElement. Items that arrive without a position are placed near the centre of the
 * visible area and staggered diagonally by AddCount. Mouse presses find the pressed direct child
 * and update SelectedItems, which deletion, snapping and arrow-key moves share, and OnItemSelected
 * is raised after each change. Loaded subscribes to the window's preview key presses and to any
 * ancestor ScaleTransform, and Unloaded undoes both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Caliburn.Micro;
using PelsaVik.Desktop.Common.Controls;
using PelsaVik.Desktop.Common.Extensions;
using PelsaVik.Desktop.Common.Interfaces;
using PelsaVik.Desktop.Common.Models;
using PelsaVik.Desktop.Common.Reactive;
using PelsaVik.WindowsPresentation;

namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// A Canvas that allows the user to click and drag any element in the Canvas to reposition it.
    /// Canvas.Left, Canvas.Top, Canvas.Width, and Canvas.Height will be updated to reposition the
    /// element.
    /// </summary>
    public class ElementCanvas : Canvas
    {
        /// <summary>
        /// Registered as attached but read through the ChildItems wrapper. Changing it runs
        /// ChildItemsChanged, which rewires the canvas to the new collection.
        /// </summary>
        public static readonly DependencyProperty ChildItemsProperty =
            DependencyProperty.RegisterAttached("ChildItems", typeof(BindableCollection<IHavePosition>), typeof(ElementCanvas),
                new PropertyMetadata(null, ChildItemsChanged));

        /// <summary>
        /// Defaults to true. SetIsEditing sets it together with the editing flag.
        /// </summary>
        public static readonly DependencyProperty IsItemsSelectableProperty =
            DependencyProperty.RegisterAttached("IsItemsSelectable", typeof(bool), typeof(ElementCanvas), new PropertyMetadata(true));

        /// <summary>
        /// When this changes, OnScaleMoveAdornersChanged passes either the ancestor
        /// ScaleTransform's ScaleX or 1 to ChangeZoomScale.
        /// </summary>
        public static readonly DependencyProperty ScaleMoveAdornersProperty = DependencyProperty.Register("ScaleMoveAdorners",
            typeof(bool), typeof(ElementCanvas), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None,
                OnScaleMoveAdornersChanged));

        /// <summary>
        /// Handed to SelectElement on every selection. A change is forwarded to ChangeAllowResize.
        /// </summary>
        public static readonly DependencyProperty AllowResizeProperty = DependencyProperty.Register("AllowResize",
            typeof(bool), typeof(ElementCanvas), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None,
                OnAllowResizeChanged));

        /// <summary>
        /// Inherits, so nested elements take the brush from the nearest ancestor that sets it. It
        /// is passed to SelectElement for the adorner outline.
        /// </summary>
        public static readonly DependencyProperty AdornerDashedLineColorProperty = DependencyProperty.Register(
            "AdornerDashedLineColor", typeof(SolidColorBrush), typeof(ElementCanvas), new FrameworkPropertyMetadata(
                new SolidColorBrush(Colors.Black), FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Tracking how many elements have been added so the position can artificially scale by this amount
        /// </summary>
        private int _addCount;

        /// <summary>
        /// Used for three things: the gap between z-index values, the diagonal offset for each
        /// added element, and the step when order is renumbered.
        /// </summary>
        private const int ZIndexIncrement = 10;

        /// <summary>
        /// The direct canvas child under the last left press. Mouse up clears it.
        /// </summary>
        private FrameworkElement _selectedElement;

        /// <summary>
        /// Width and height given to items that arrive with an empty position. It is also the
        /// margin in the AddCount space check.
        /// </summary>
        private int _newElementSize = 80;

        /// <summary>
        /// The setter wraps to 1 when the next stagger would not fit. Example: a 400x300 canvas
        /// centred at (200,150) has SpaceLimit 150, so 7 is kept (70+80=150) but 8 gives 160 and
        /// becomes 1.
        /// </summary>
        private int AddCount
        {
            get { return _addCount; }
            set
            {
                if (SpaceLimit < (ZIndexIncrement * value) + _newElementSize)
                {
                    _addCount = 1;
                    return;
                }

                _addCount = value;
            }
        }

        /// <summary>
        /// The highest ZIndex among the children, ignoring Int32.MaxValue, or 0 when there are
        /// none. Example: children at 10, 20 and Int32.MaxValue give 20, so the next item gets
        /// order 30.
        /// </summary>
        private int AddOrder
        {
            get
            {
                return Children.Count <= 0
                    ? 0
                    : Children.OfType<UIElement>()
                        .Select(ElementCanvasExtensions.GetZOrder)
                        .Where(z => z < Int32.MaxValue)
                        .DefaultIfEmpty(0)
                        .Max();
            }
        }

        /// <summary>
        /// The smallest distance from AddOrig to the canvas's right or bottom edge. It bounds how
        /// far the diagonal staggering can run.
        /// </summary>
        private double SpaceLimit => Math.Min(ActualHeight - AddOrig.Y, ActualWidth - AddOrig.X);

        /// <summary>
        /// The centre of the part of the canvas shown by an enclosing ScrollViewer, in canvas
        /// coordinates. With no ScrollViewer it is the canvas centre.
        /// </summary>
        private Point AddOrig
        {
            get
            {
                var parent = TreeHelper.TryFindParent<ScrollViewer>(this);
                if (parent == null)
                {
                    return new Point(ActualWidth / 2, ActualHeight / 2);
                }
                var parentTopLeft = parent.TranslatePoint(new Point(0, 0), this);
                Point parentBottomRight = parent.TranslatePoint(new Point(parent.ActualWidth, parent.ActualHeight), this);
                // Only the bottom-right corner is clamped to the canvas size, so a viewport larger
                // than the canvas does not push the centre past the canvas.
                parentBottomRight = new Point(Math.Min(parentBottomRight.X, ActualWidth), Math.Min(parentBottomRight.Y, ActualHeight));
                return new Point(parentTopLeft.X + (parentBottomRight.X - parentTopLeft.X) / 2,
                    parentTopLeft.Y + (parentBottomRight.Y - parentTopLeft.Y) / 2);
            }
        }

        public ElementCanvas()
        {
            // The keyboard and zoom hooks need the window and the ancestors, which are available
            // only after loading.
            Loaded += ElementCanvas_Loaded;
            Unloaded += ElementCanvas_Unloaded;
        }

        /// <summary>
        /// Raised with the live SelectedItems collection after every selection change, including
        /// when the selection is cleared.
        /// </summary>
        public event EventHandler<IEnumerable<IHavePosition>> OnItemSelected;

        /// <summary>
        /// Collection of all currently selected items
        /// </summary>
        public IObservableCollection<IHavePosition> SelectedItems { get; } = new BindableCollection<IHavePosition>();

        /// <summary>
        /// Replaces the selection with one item. Passing null or an object without a position
        /// leaves the selection empty but still raises OnItemSelected.
        /// </summary>
        public void SetSelectedItem(object obj)
        {
            SelectedItems.Clear();
            AddSelectedItem(obj, false);
        }

        public void AddSelectedItem(object obj, bool isMultiSelect)
        {
            if (obj is IHavePosition item)
            {
                SelectedItems.Add(item);
                // The snap settings are passed as a lambda, so the adorner reads whatever
                // EnableSnapToGrid stored last rather than the value at selection time.
                item.GetView().SelectElement(AllowResize, () => _snapToGridAttributes, InvokeSnapToGridStateChanged, AdornerDashedLineColor, this, isMultiSelect);
            }
            OnItemSelected?.Invoke(this, SelectedItems);
        }

        public BindableCollection<IHavePosition> ChildItems
        {
            get { return (BindableCollection<IHavePosition>)GetValue(ChildItemsProperty); }
            set { SetValue(ChildItemsProperty, value); }
        }

        public bool IsItemsSelectable
        {
            get { return (bool)GetValue(IsItemsSelectableProperty); }
            set { SetValue(IsItemsSelectableProperty, value); }
        }

        public bool ScaleMoveAdorners
        {
            get { return (bool)GetValue(ScaleMoveAdornersProperty); }
            set { SetValue(ScaleMoveAdornersProperty, value); }
        }

        public bool AllowResize
        {
            get { return (bool)GetValue(AllowResizeProperty); }
            set { SetValue(AllowResizeProperty, value); }
        }

        public SolidColorBrush AdornerDashedLineColor
        {
            get => (SolidColorBrush)GetValue(AdornerDashedLineColorProperty);
            set => SetValue(AdornerDashedLineColorProperty, value);
        }

        /// <summary>
        /// Walks up from the source of an event until it reaches an element that is directly in
        /// Children. Returns null if the walk runs past the root.
        /// </summary>
        public FrameworkElement FindCanvasChild(DependencyObject depObj)
        {
            while (depObj != null)
            {
                var frameworkElement = depObj as FrameworkElement;
                if (frameworkElement != null && Children.Contains(frameworkElement))
                {
                    break;
                }

                // Visuals follow their visual parent. Content elements such as text runs have no
                // visual parent, so their logical parent is used instead.
                if (depObj is Visual || depObj is System.Windows.Media.Media3D.Visual3D)
                {
                    depObj = VisualTreeHelper.GetParent(depObj);
                }
                else
                {
                    depObj = LogicalTreeHelper.GetParent(depObj);
                }
            }

            return depObj as FrameworkElement;
        }

        /// <summary>
        /// Clears the model selection and raises OnItemSelected, then removes the adorners from
        /// every child, selected or not.
        /// </summary>
        public void DeselectAll()
        {
            SelectedItems.Clear();
            OnItemSelected?.Invoke(this, SelectedItems);
            foreach (var c in Children.OfType<FrameworkElement>())
            {
                c.DeselectElement();
            }
        }

        public void DeselectItem(FrameworkElement element)
        {
            // The element's DataContext is the item. Remove does nothing if the item is not
            // selected.
            SelectedItems.Remove(element.DataContext as IHavePosition);
            OnItemSelected?.Invoke(this, SelectedItems);
            element.DeselectElement();
        }

        /// <summary>
        /// Adds the view of every current item back to Children and assigns positions to any item
        /// that lacks one.
        /// </summary>
        public void ReInitialize()
        {
            if(ChildItems == null) return;
            ChildItems.Apply(p => AddToView(this, p));
        }

        public bool IsMultiSelect
        {
            get
            {
                // Multi-select if either shift key or ctrl key is pressed (Windows standard).
                return Keyboard.IsKeyDown(Key.LeftShift)
                    || Keyboard.IsKeyDown(Key.RightShift)
                    || Keyboard.IsKeyDown(Key.LeftCtrl)
                    || Keyboard.IsKeyDown(Key.RightCtrl);
            }
        }

        /// <summary>
        /// Sets the flag that gates keyboard editing, and the selectable property. It hides the
        /// adorners of selected items but leaves SelectedItems unchanged.
        /// </summary>
        public void SetIsEditing(bool isEditing)
        {
            _isEditingChart = isEditing;
            IsItemsSelectable = isEditing;
            SelectedItems.Apply(e => e.GetView().DeselectElement());
        }

        /// <summary>
        /// Deletes a batch of elements from the original collection.
        /// </summary>
        /// <param name="elementsToDelete"></param>
        public void DeleteElements(IEnumerable<IHavePosition> elementsToDelete)
        {
            // Copied first because callers pass SelectedItems, and SetSelectedItem clears that
            // collection below.
            var deleteList = elementsToDelete?.ToList();
            if (deleteList == null || !deleteList.Any()) return;
            foreach (var e in deleteList)
            {
                // Removal fires the collection's remove handler, which takes the view off the
                // canvas and stops watching the item.
                ChildItems.Remove(e);
            }
            // Null clears the selection and still raises OnItemSelected with an empty set.
            SetSelectedItem(null);
        }

        /// <summary>
        /// Moves and/or resizes the element visually (on the canvas). Does not update the underlying position.
        /// </summary>
        public void MoveElement(FrameworkElement elementView, PositionModel newPos)
        {
            if (elementView == null) return;
            SetLeft(elementView, newPos.Left);
            SetTop(elementView, newPos.Top);
            elementView.Width = newPos.Width;
            elementView.Height = newPos.Height;
            // The model's Order becomes the Canvas ZIndex.
            SetZIndex(elementView, newPos.Order);
        }

        /// <summary>
        /// Rebuilds a bottom-to-top list of all items, moves the given elements within it, then
        /// renumbers every item and writes the new order into both the view and the model.
        /// </summary>
        public void UpdateElementsZIndex(List<IHavePosition> elementsToUpdate, ChangeOrder operation)
        {
            var currentOrder = new List<IHavePosition>();
            ISelectable selectedAdorner = null;

            // If more than one item reports Selected, the last one found is the one whose z-index
            // goes through UpdateSelectedZIndex.
            foreach (var item in ChildItems)
            {
                currentOrder.Add(item);
                if (item is ISelectable selectedItem && selectedItem.Selected)
                {
                    selectedAdorner = selectedItem;
                }
            }

            // sort from bottom to top in z-order, or top to bottom for Forward and Back
            elementsToUpdate.Sort((a, b) => operation == ChangeOrder.Forward || operation == ChangeOrder.Back
                ? b.Position.Order.CompareTo(a.Position.Order)
                : a.Position.Order.CompareTo(b.Position.Order));
            // currentOrder runs bottom to top, and each index refers to the order left by the
            // previous move.
            currentOrder.Sort((a, b) => a.Position.Order.CompareTo(b.Position.Order));

            // create the new ordering with forward/backward or front/back
            foreach (var element in elementsToUpdate)
            {
                // The index is read before removal, so after Remove the same index points at the
                // element that was just above.
                var index = currentOrder.IndexOf(element);
                currentOrder.Remove(element);
                switch (operation)
                {
                    case ChangeOrder.Forward:
                        // The index was taken before removal, so index + 1 is one slot higher.
                        // Example: [A,B,C] moving A forward gives index 0, then [B,C], then
                        // [B,A,C]. Min keeps the insert within the shortened list. An element
                        // stays under a selected one that could not move, so it does not pass it.
                        currentOrder.Insert(elementsToUpdate.Contains(currentOrder.ElementAtOrDefault(index))
                            ? index : Math.Min(index + 1, currentOrder.Count), element);
                        break;
                    // Elements are processed bottom first, so the lowest selected element reaches
                    // the top first and the others stack above it in their old relative order.
                    case ChangeOrder.Front:
                        currentOrder.Insert(currentOrder.Count, element);
                        break;
                    // Example: in [A,B,C], moving B and C backward handles B first, giving
                    // [B,A,C], then C from index 2, giving [B,C,A].
                    case ChangeOrder.Backward:
                        // Max keeps an element already at the bottom at index 0. An element stays
                        // above a selected one that could not move, so it does not pass it.
                        currentOrder.Insert(elementsToUpdate.Contains(currentOrder.ElementAtOrDefault(index - 1))
                            ? index : Math.Max(index - 1, 0), element);
                        break;
                    // Elements are processed top first, so each later, lower element is inserted
                    // beneath the earlier ones and relative order is kept.
                    case ChangeOrder.Back:
                        currentOrder.Insert(0, element);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            // Renumbers every item as 10, 20, 30 and so on from bottom to top, so gaps or
            // duplicates in the old orders disappear. Example: three items get 10, 20 and 30.
            var z = ZIndexIncrement;
            foreach (var e in currentOrder)
            {
                // element should always be on top of the adorner
                if (selectedAdorner == e)
                {
                    ElementCanvasExtensions.UpdateSelectedZIndex(z);
                }
                else
                {
                    SetZIndex(e.ActualView, z);
                }

                if (e != null)
                {
                    // Writing Position raises PropertyChanged, and for watched items MoveElement
                    // applies the same z-index again.
                    e.Position = new PositionModel(e.Position, z);
                }

                z += ZIndexIncrement;
            }
        }

        /// <summary>
        /// Null until EnableSnapToGrid is called. The selection lambdas read it lazily.
        /// </summary>
        SnapToGridAttributes _snapToGridAttributes;

        public void EnableSnapToGrid(SnapToGridAttributes snapToGridAttributes)
        {
            // Null throws ArgumentNullException.
            _snapToGridAttributes = snapToGridAttributes ??
                                    throw new ArgumentNullException("snapToGridAttributes");
        }

        public void DisableSnapToGrid()
        {
            if (_snapToGridAttributes != null)
            {
                // The attributes object is kept, so adorners that still read it see snapping
                // turned off.
                _snapToGridAttributes.IsSnapToGridEnabled = false;
            }
        }

        public event EventHandler<SnapToGridStateChangedEventArgs> SnapToGridStateChanged;
        /// <summary>
        /// Must be true for keyboard deletes and arrow moves to act. Only SetIsEditing sets it.
        /// </summary>
        private bool _isEditingChart;
        private IDisposable _keyDownSubscription;
        /// <summary>
        /// Records whether OnZoomScaleChanged was attached, so Unloaded detaches only what Loaded
        /// attached.
        /// </summary>
        private bool _scaleTransformChangedSubscribed;

        public void InvokeSnapToGridStateChanged(SnapToGridStateChangedEventArgs args)
        {
            // The handler always receives the current selection, which overwrites any SnappedItems
            // the caller set.
            args.SnappedItems = SelectedItems;
            SnapToGridStateChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Moves the canvas from the old item collection to the new one: it stops watching old
        /// items, clears the views, hooks the new collection's change notices and shows its current
        /// items.
        /// </summary>
        static void ChildItemsChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            var canvas = obj as ElementCanvas;
            if (canvas == null)
            {
                return;
            }

            var oldColl = e.OldValue as BindableCollection<IHavePosition>;
            if (oldColl != null)
            {
                foreach (var p in oldColl)
                {
                    canvas.UnsubscribeFromChildPosition(p);
                }
                // The old items' views are removed, so only views from the new collection remain.
                canvas.Children.Clear();
            }

            var newColl = e.NewValue as BindableCollection<IHavePosition>;
            if (newColl != null)
            {
                // The add, remove and reset handlers keep Children and the PropertyChanged
                // subscriptions in step with the collection.
                newColl.OnChanged(a =>
                {
                    AddToView(canvas, a);
                    canvas.SubscribeToChildPosition(a);
                }, d =>
                {
                    canvas.Children.Remove(d.ActualView);
                    canvas.UnsubscribeFromChildPosition(d);
                }, () =>
                {
                    foreach (var p in canvas.ChildItems)
                    {
                        canvas.UnsubscribeFromChildPosition(p);
                    }
                    canvas.Children.Clear();
                });
                // Items already present raise no add notice, so they are watched here and shown by
                // ReInitialize below.
                foreach (var p in newColl)
                {
                    canvas.SubscribeToChildPosition(p);
                }
            }
            canvas.ReInitialize();
        }

        void SubscribeToChildPosition(IHavePosition havePosition)
        {
            havePosition.PropertyChanged += OnChildPositionChanged;
        }

        void UnsubscribeFromChildPosition(IHavePosition havePosition)
        {
            havePosition.PropertyChanged -= OnChildPositionChanged;
        }

        void OnChildPositionChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only Position changes move the view. Other property changes are ignored.
            if (e.PropertyName == nameof(IHavePosition.Position))
            {
                if (!(sender is IHavePosition havePosition))
                {
                    return;
                }

                MoveElement(havePosition.ActualView, havePosition.Position);
            }
        }

        /// <summary>
        /// Adds the element to the view
        /// </summary>
        private static void AddToView(ElementCanvas canvas, IHavePosition a)
        {
            if (canvas == null || a == null)
            {
                return;
            }

            // An empty position gets an 80x80 box offset diagonally from AddOrig. Example: with
            // AddOrig (200,150), AddCount 3 and AddOrder 20, the item gets (230,180), size 80x80,
            // order 30.
            if (a.Position.IsEmpty)
            {
                var positionModel = new PositionModel(canvas.AddOrig.X + (ZIndexIncrement * canvas.AddCount),
                    canvas.AddOrig.Y + (ZIndexIncrement * canvas.AddCount),
                    canvas._newElementSize, canvas._newElementSize,
                    canvas.AddOrder + ZIndexIncrement);
                a.Position = positionModel;
            }
            else if (a.Position.Order == -1)
            {
                // Order -1 keeps the stored geometry but gives the item the next z-index above the
                // current top.
                var positionModel = new PositionModel(
                    a.Position.X, a.Position.Y,
                    a.Position.Width, a.Position.Height,
                    canvas.AddOrder + ZIndexIncrement);
                a.Position = positionModel;
            }

            // A view can have only one visual parent, so it is detached from any other Canvas
            // first. Adding it while it still had a parent would throw.
            var view = a.GetView();
            if (view != null)
            {
                (view.Parent as Canvas)?.Children.Remove(view);
                canvas.Children.Add(view);
                // Goes through the setter, which wraps the stagger back to 1 when the next offset
                // would run past SpaceLimit.
                canvas.AddCount++;
            }
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            // Releases any mouse capture the pressed element holds and forgets the element, which
            // ends the press.
            _selectedElement?.ReleaseMouseCapture();
            _selectedElement = null;
        }

        /// <summary>
        /// Runs in the preview phase, so it acts before child elements handle the press.
        /// </summary>
        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            _selectedElement = FindCanvasChild(e.Source as DependencyObject);
            if (_selectedElement == null)
            {
                // A press on empty canvas space clears the whole selection.
                DeselectAll();
                return;
            }

            // With Shift or Ctrl held, the press toggles the item. Otherwise it replaces the
            // selection.
            if (IsMultiSelect)
            {
                if (SelectedItems.Contains(_selectedElement.DataContext))
                {
                    DeselectItem(_selectedElement);
                }
                else
                {
                    AddSelectedItem(_selectedElement.DataContext, true);
                }
            }
            else
            {
                SetSelectedItem(_selectedElement.DataContext);
            }
        }

        void ElementCanvas_Unloaded(object sender, RoutedEventArgs e)
        {
            _keyDownSubscription?.Dispose();
            // The flag avoids detaching a handler that Loaded never attached. An ArgumentException
            // from the removal is ignored.
            if (FindScaleTransform(this) is { } scaleTransform && _scaleTransformChangedSubscribed != false)
            {
                try
                {
                    scaleTransform.Changed -= OnZoomScaleChanged;
                }
                catch (ArgumentException)
                {
                }
                _scaleTransformChangedSubscribed = false; // Reset the flag
            }
        }

        void ElementCanvas_Loaded(object sender, RoutedEventArgs rea)
        {
            // Loaded can fire more than once, so any earlier key subscription is disposed before a
            // new one is made.
            _keyDownSubscription?.Dispose();
            _keyDownSubscription = this.TryFindParent<Window>()
                .ObservePreviewKeyDown()
                .Subscribe(e => OnElementPreviewKeyDown(e.EventArgs));

            // Find ScaleTransform when loaded and get the starting value
            if (FindScaleTransform(this) is { } scaleTransform)
            {
                scaleTransform.Changed += OnZoomScaleChanged;
                _scaleTransformChangedSubscribed = true; // Set the flag

                // Initialize ZoomScale from ScaleTransform.ScaleX (Assuming uniform Zoom)
                ElementCanvasExtensions.ZoomScale = scaleTransform.ScaleX;
            }
        }

        /// <summary>
        /// Handles Delete, the arrow keys, Home, Ctrl+D and Ctrl+P, and lets every other key pass
        /// untouched.
        /// </summary>
        private void OnElementPreviewKeyDown(KeyEventArgs e)
        {
            if (e.Key != Key.Delete && e.Key != Key.Down && e.Key != Key.Up && e.Key != Key.Left
                && e.Key != Key.Right && e.Key != Key.Home &&
                !(Keyboard.Modifiers == ModifierKeys.Control && e.Key is (Key.D or Key.P)))
            {
                return;
            }

            // Ctrl+P is marked handled and does nothing else, so it stops here whatever the
            // selection.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.P)
            {
                e.Handled = true;
                return;
            }

            // The remaining keys act only when something is selected and editing is on. Ctrl+D and
            // Home pass the filter and, when both conditions hold, are only marked handled.
            if (!SelectedItems.Any() || !_isEditingChart)
            {
                return;
            }

            if (e.Key == Key.Delete)
            {
                DeleteElements(SelectedItems);
            }

            if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
            {
                // The selection is copied before the loop and not enumerated directly.
                var refItems = new List<IHavePosition>();
                foreach (var item in SelectedItems)
                {
                    refItems.Add(item);
                }

                ElementCanvasExtensions.ElementSizeChanged = true;
                var upDown = 0;
                var leftRight = 0;
                // Left and Right set the first Move argument, and Up and Down the second, each by
                // one unit. Example: Up gives Move(0, -1).
                switch (e.Key)
                {
                    case Key.Left: upDown = -1; break;
                    case Key.Right: upDown = 1; break;
                    case Key.Up: leftRight = -1; break;
                    case Key.Down: leftRight = 1; break;
                }

                foreach (var item in refItems)
                {
                    // The resize adorner is removed before the move and SelectElement rebuilds the
                    // selection visuals afterwards. The change notice from Position moves the view
                    // through MoveElement.
                    item.ActualView.RemoveResizeAdorner();
                    item.Position = item.Position.Move(upDown, leftRight);
                    item.ActualView.SelectElement(AllowResize, () => _snapToGridAttributes, InvokeSnapToGridStateChanged, AdornerDashedLineColor, this, SelectedItems.Count > 1);
                }
            }

            // Every key that gets this far is marked handled so that it goes no further.
            e.Handled = true;
        }

        /// <summary>
        /// Enabling uses the ancestor's ScaleX and disabling resets to 1. Example: turning it on
        /// under a ScaleX of 1.5 passes 1.5, and turning it off passes 1.
        /// </summary>
        static void OnScaleMoveAdornersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ElementCanvas thisElementCanvas)) return;

            var zoomScale = 1d;
            var scaleTransform = FindScaleTransform(thisElementCanvas);

            if ((bool)e.NewValue
                && scaleTransform is not null
                && Math.Abs(zoomScale - scaleTransform.ScaleX) > 0.000001)
            {
                zoomScale = scaleTransform.ScaleX;
            }

            thisElementCanvas.ChangeZoomScale(zoomScale);
        }

        static void OnAllowResizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ElementCanvas EC))
            {
                return;
            }

            EC.ChangeAllowResize((bool)e.NewValue);
        }

        /// <summary>
        /// Runs when the found ScaleTransform changes. The new ScaleX is applied only while
        /// ScaleMoveAdorners is true.
        /// </summary>
        void OnZoomScaleChanged(object sender, EventArgs args)
        {
            var zoomScale = sender as ScaleTransform;
            if (zoomScale is null)
            {
                return;
            }

            if (ScaleMoveAdorners)
            {
                // Update ZoomScale
                this.ChangeZoomScale(zoomScale.ScaleX);
            }
        }

        /// <summary>
        /// Walks the logical parents until it reaches an element whose type is exactly Window, and
        /// returns the first ScaleTransform found in a LayoutTransform, or null.
        /// </summary>
        static ScaleTransform FindScaleTransform(FrameworkElement control)
        {
            DependencyObject parent = LogicalTreeHelper.GetParent(control);

            while (parent is FrameworkElement parentElement && parentElement.GetType() != typeof(Window))
            {
                ScaleTransform scaleTransform =
                GetScaleTransform(parentElement.LayoutTransform);

                if (scaleTransform != null)
                {
                    return scaleTransform;
                }

                parent = LogicalTreeHelper.GetParent(parentElement);
            }

            return null;
        }

        /// <summary>
        /// Accepts a ScaleTransform directly, or the first ScaleTransform among a TransformGroup's
        /// immediate children. Nested groups are not searched.
        /// </summary>
        static ScaleTransform GetScaleTransform(Transform transform)
        {
            if (transform is ScaleTransform scaleTransform)
            {
                return scaleTransform;
            }
            else if (transform is TransformGroup transformGroup)
            {
                foreach (var child in transformGroup.Children)
                {
                    if (child is ScaleTransform childScaleTransform)
                    {
                        return childScaleTransform;
                    }
                }
            }

            return null;
        }
    }
}
