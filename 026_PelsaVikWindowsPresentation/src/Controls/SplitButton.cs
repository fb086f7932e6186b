/*
 * A drop-down split button built on Selector: the header shows the current selection and runs its
 * click again, and a popup lists the items. A selection change flows through OnSelectionChanged,
 * SetAsTopButton and SelectItem, which fill the read-only SelectionBoxItem,
 * SelectionBoxItemTemplate and SelectionItem properties that the template displays. Opening the
 * drop-down captures the mouse in SubTree mode, so the class-level mouse and capture handlers can
 * close it on clicks outside the popup. Keyboard navigation uses FocusIndex and _highlighted,
 * which the SplitButtonItem containers update through NotifyOfHighlight and
 * NotifySplitButtonItemMouseUp. OnApplyTemplate must run before popup-related code, because it
 * finds the popup named PART_Popup.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Linq;
using System.Windows.Shapes;
using System.ComponentModel;

namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// XAML children become Items directly, and ItemContainerStyle is typed for SplitButtonItem
    /// containers.
    /// </summary>
    [StyleTypedPropertyAttribute(Property = "ItemContainerStyle", StyleTargetType = typeof(SplitButtonItem))]
    [ContentProperty("Items")]
    public class SplitButton : Selector
    {
        /// <summary>
        /// The default is a third of the primary screen height, read once when the type
        /// initializes; for example, a 1080 px screen gives 360.
        /// </summary>
        public static readonly DependencyProperty MaxDropDownHeightProperty =
            DependencyProperty.Register("MaxDropDownHeight", typeof(double), typeof(SplitButton),
                new PropertyMetadata(SystemParameters.PrimaryScreenHeight / 3.0));

        /// <summary>
        /// Binds two-way by default, so a bound bool receives opens and closes made by the control.
        /// Every change runs OnIsDropDownOpenChanged, which handles mouse capture and visual state.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty =
            DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(SplitButton),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                    OnIsDropDownOpenChanged));

        /// <summary>
        /// The brush is read only when an item becomes selected, when SelectItem copies it onto
        /// that item's CheckedBrush.
        /// </summary>
        public static readonly DependencyProperty SelectedBrushProperty =
            DependencyProperty.Register("SelectedBrush", typeof(Brush), typeof(SplitButton),
                new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Transparent),
                    FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// The key is protected, so only this class and subclasses can set it. The empty-string
        /// default shows nothing before the first selection.
        /// </summary>
        protected static readonly DependencyPropertyKey SelectionBoxItemPropertyKey =
            DependencyProperty.RegisterReadOnly("SelectionBoxItem", typeof(object), typeof(SplitButton),
                new PropertyMetadata(string.Empty));

        public static readonly DependencyProperty SelectionBoxItemProperty =
            SelectionBoxItemPropertyKey.DependencyProperty;

        protected static readonly DependencyPropertyKey SelectionBoxItemTemplatePropertyKey =
            DependencyProperty.RegisterReadOnly("SelectionBoxItemTemplate", typeof(DataTemplate), typeof(SplitButton),
                new PropertyMetadata(default(DataTemplate)));

        public static readonly DependencyProperty SelectionBoxItemTemplateProperty =
            SelectionBoxItemTemplatePropertyKey.DependencyProperty;

        /// <summary>
        /// Holds the container of the current selection. Update checks it so that it does not
        /// replace a selection already made through binding.
        /// </summary>
        protected static readonly DependencyPropertyKey SelectionItemPropertyKey =
            DependencyProperty.RegisterReadOnly("SelectionItem", typeof(SplitButtonItem), typeof(SplitButton),
                new PropertyMetadata(default(SplitButtonItem)));

        public static readonly DependencyProperty SelectionItemProperty = SelectionItemPropertyKey.DependencyProperty;
        /// <summary>
        /// The selected item's content when that content is a UIElement. It is painted into the
        /// header through a VisualBrush, and its LayoutUpdated event is hooked to
        /// CloneLayoutUpdated for one element at a time.
        /// </summary>
        private UIElement _clonedElement;
        /// <summary>
        /// Stays null until OnApplyTemplate finds a Popup named PART_Popup in the template.
        /// </summary>
        private Popup _dropDownPopup;
        /// <summary>
        /// The item highlighted in the open list, which Enter and Space run. OnPopupClosed clears
        /// it.
        /// </summary>
        private SplitButtonItem _highlighted;
        /// <summary>
        /// The last container passed to SelectItem. It is used for the same-item early return and
        /// by ExecuteHeader.
        /// </summary>
        private SplitButtonItem _selectedItem;

        /// <summary>
        /// The resource key each Separator container gets its style from, applied in
        /// PrepareContainerForItemOverride.
        /// </summary>
        public static string SeparatorStyleKey = "SeparatorStyleKey";
        /// <summary>
        /// -1 means no list item has keyboard focus, so the first Down press moves to index 0.
        /// </summary>
        private int _focusIndex = -1;

        /// <summary>
        /// Turning off Tab, Control+Tab and arrow navigation keeps arrow keys from moving focus on
        /// their own, so OnKeyDown handles them. MouseDown and MouseMove pass true, so their
        /// handlers run even when a child item has already marked the event handled.
        /// </summary>
        static SplitButton()
        {
            KeyboardNavigation.TabNavigationProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(KeyboardNavigationMode.None));
            KeyboardNavigation.ControlTabNavigationProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(KeyboardNavigationMode.None));
            KeyboardNavigation.DirectionalNavigationProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(KeyboardNavigationMode.None));
          FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(typeof(SplitButton)));
          EventManager.RegisterClassHandler(typeof(SplitButton), AccessKeyManager.AccessKeyPressedEvent,
              new AccessKeyPressedEventHandler(OnAccessKeyPressed));
          EventManager.RegisterClassHandler(typeof(SplitButton), Mouse.LostMouseCaptureEvent, new MouseEventHandler(OnLostMouseCapture));
          EventManager.RegisterClassHandler(typeof(SplitButton), Mouse.MouseDownEvent, new MouseButtonEventHandler(OnMouseButtonDown),
              true);
          EventManager.RegisterClassHandler(typeof(SplitButton), Mouse.MouseMoveEvent, new MouseEventHandler(OnMouseMove), true);
          EventManager.RegisterClassHandler(typeof(SplitButton), Mouse.PreviewMouseDownEvent,
                new MouseButtonEventHandler(OnPreviewMouseButtonDown));
        }

        public SplitButton()
        {
            // Read once at construction. If no main window exists yet, none of the window handlers
            // below are ever attached.
            Window window = Application.Current.MainWindow;

            if (window != null)
            {
                // These handlers are attached to the window that is the main window when the
                // control is built; they are detached when the control is unloaded and attached
                // again when it is loaded.
                EventHandler locationChanged = (sender, args) => { RedrawPopup(); };
                SizeChangedEventHandler sizeChanged = (sender, args) => { RedrawPopup(); };
                // Reopens the drop-down when the window is activated again, if the deactivated
                // handler closed it.
                EventHandler activated = (sender, args) =>
                {
                    if (ShowOnActivated)
                    {
                        IsDropDownOpen = true;
                        ShowOnActivated = false;
                    }
                };
                // Closes an open drop-down when the window loses activation and sets
                // ShowOnActivated, so the activated handler reopens it later.
                EventHandler deactivated = (sender, args) =>
                {
                    if (IsDropDownOpen)
                    {
                        IsDropDownOpen = false;
                        ShowOnActivated = true;
                    }
                };
                // attach runs in the constructor and again on every Loaded. The flag stops the
                // four handlers from being added twice.
                bool attached = false;
                Action attach = () =>
                {
                    if (attached) return;
                    attached = true;
                    window.LocationChanged += locationChanged;
                    window.SizeChanged += sizeChanged;
                    window.Activated += activated;
                    window.Deactivated += deactivated;
                };
                // Attaching right away makes the handlers live before the first Loaded, so that
                // Loaded call is a no-op.
                attach();
                Loaded += (sender, args) => { attach(); };
                // Detaching on unload means the window no longer points at this control through
                // these handlers until the next Loaded.
                Unloaded += (sender, args) =>
                {
                    if (!attached) return;
                    attached = false;
                    window.LocationChanged -= locationChanged;
                    window.SizeChanged -= sizeChanged;
                    window.Activated -= activated;
                    window.Deactivated -= deactivated;
                };
            }
        }

        /// <summary>
        /// Set by the window's deactivated handler and consumed by its activated handler. Callers
        /// can also set it to open the list on the next activation.
        /// </summary>
        public bool ShowOnActivated { get; set; }

        /// <summary>
        /// Performs a redraw of the popup to avoid UI lag 
        /// </summary>
        private void RedrawPopup()
        {
            if (_dropDownPopup == null)
                return;

            // Shifting the offset by one and back leaves its value unchanged but makes the Popup
            // place itself again, so it follows the window when it moves or resizes.
            _dropDownPopup.HorizontalOffset += 1.0;
            _dropDownPopup.HorizontalOffset -= 1.0;
        }

        /// <summary>
        /// Updated by OnMouseMove while the list is open and reset in OnPopupClosed.
        /// </summary>
        private bool IsMouseOverPopup { get; set; }

        /// <summary>
        /// Latches to true once the pointer has been over the popup since the last IsDropDownOpen
        /// change; OnIsDropDownOpenChanged resets it.
        /// </summary>
        private bool HasMouseEnteredPopup { get; set; }

        /// <summary>
        /// True only when this control itself holds capture; capture taken by a child element gives
        /// false.
        /// </summary>
        private bool HasCapture => Mouse.Captured == this;

        public SplitButtonItem SelectionItem
        {
            get
            {
                return (SplitButtonItem)GetValue(SelectionItemProperty);
            }
            private set
            {
                SetValue(SelectionItemPropertyKey, value);
            }
        }

        /// <summary>
        /// Separators skip ItemContainerStyle (see ShouldApplyItemContainerStyle), so here they get
        /// their style from a dynamic resource reference instead.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);

            Separator separator = element as Separator;
            if (separator != null)
            {
                separator.SetResourceReference(StyleProperty, SeparatorStyleKey);
            }
        }

        public DataTemplate SelectionBoxItemTemplate
        {
            get
            {
                return (DataTemplate)GetValue(SelectionBoxItemTemplateProperty);
            }
            private set
            {
                SetValue(SelectionBoxItemTemplatePropertyKey, value);
            }
        }

        public object SelectionBoxItem
        {
            get { return GetValue(SelectionBoxItemProperty); }
            private set { SetValue(SelectionBoxItemPropertyKey, value); }
        }

        [TypeConverter(typeof(LengthConverter)), Category("Layout"), Bindable(true)]
        public double MaxDropDownHeight
        {
            get { return (double)GetValue(MaxDropDownHeightProperty); }
            set { SetValue(MaxDropDownHeightProperty, value); }
        }

        [Category("Appearance"), Bindable(true), Browsable(false)]
        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        [Category("Appearance"), Bindable(true)]
        public Brush SelectedBrush
        {
            get { return (Brush)GetValue(SelectedBrushProperty); }
            set { SetValue(SelectedBrushProperty, value); }
        }

        private int FocusIndex
        {
            get { return _focusIndex; }
            set { _focusIndex = value; }
        }

        /// <summary>
        /// Acts only on clicks whose original source contains this control in its visual tree.
        /// Clicks on items inside the list are not such ancestors and pass through to the items.
        /// </summary>
        private static void OnPreviewMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            SplitButton splitButton = (SplitButton)sender;
            Visual visual = e.OriginalSource as Visual;

            if (visual == null || !visual.IsAncestorOf(splitButton))
                return;

            if (splitButton.IsDropDownOpen)
            {
                splitButton.Close();
            }
        }

        /// <summary>
        /// Records whether the pointer is over the popup. Past the early return, capture has moved
        /// off the control, the left button is down and the pointer has entered the popup. Dragging
        /// outside the popup in that state releases capture, and OnLostMouseCapture then decides
        /// whether to close.
        /// </summary>
        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            SplitButton splitButton = (SplitButton)sender;

            if (splitButton.IsDropDownOpen)
            {
                bool isMouseOver = splitButton._dropDownPopup.IsMouseOver;
                splitButton.IsMouseOverPopup = isMouseOver;
                splitButton.HasMouseEnteredPopup |= isMouseOver;
            }

            if (splitButton.HasCapture || Mouse.LeftButton != MouseButtonState.Pressed || !splitButton.HasMouseEnteredPopup)
                return;

            if (splitButton.IsDropDownOpen && Mouse.LeftButton == MouseButtonState.Pressed && !splitButton.IsMouseOverPopup)
            {
                splitButton.ReleaseMouseCapture();
            }

            e.Handled = true;
        }

        /// <summary>
        /// Handles pressing on the control, dragging into the list and releasing outside it: the
        /// list closes and the release is consumed.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (HasMouseEnteredPopup && !IsMouseOverPopup && IsDropDownOpen)
            {
                Close();
                e.Handled = true;
            }

            base.OnMouseLeftButtonUp(e);
        }

        /// <summary>
        /// Runs even for handled events: it first pulls keyboard focus into the control, then
        /// closes the list only when the control holds no capture and the click originated on the
        /// control itself.
        /// </summary>
        private static void OnMouseButtonDown(object sender, MouseButtonEventArgs e)
        {
            SplitButton splitButton = (SplitButton)sender;

            if (!splitButton.IsKeyboardFocusWithin)
                splitButton.Focus();

            if (splitButton.HasCapture || e.OriginalSource != splitButton)
                return;

            splitButton.Close();
            e.Handled = true;
        }

        /// <summary>
        /// Closing the list calls Mouse.Capture(null), which also lands here. The list stays open
        /// if the pointer is still over the control or the popup.
        /// </summary>
        private static void OnLostMouseCapture(object sender, MouseEventArgs e)
        {
            SplitButton splitButton = (SplitButton)sender;

            if (!splitButton.HasCapture && !splitButton.IsMouseOverPopup && !splitButton.IsMouseOver)
            {
                splitButton.Close();
            }
            splitButton.ChangeVisualState(true);
        }

        /// <summary>
        /// Focus moving outside the control closes the list; the focus visual state is refreshed
        /// either way.
        /// </summary>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnIsKeyboardFocusWithinChanged(e);

            if (IsDropDownOpen && !IsKeyboardFocusWithin)
                Close();
            ChangeVisualState(true);
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);

            if (IsDropDownOpen && !IsKeyboardFocusWithin)
                Close();
            ChangeVisualState(true);
        }

        /// <summary>
        /// Header items never keep the list open; a list item keeps it open only when its
        /// StaysOpenOnClick is set.
        /// </summary>
        private static bool ShouldStayOpenOnClick(SplitButtonItem item)
        {
            return item != null && !item.IsInHeader && item.StaysOpenOnClick;
        }

        /// <summary>
        /// Access keys count only while the list is open and only when the event's source is this
        /// control.
        /// </summary>
        private static void OnAccessKeyPressed(object sender, AccessKeyPressedEventArgs e)
        {
            SplitButton splitButton = sender as SplitButton;

            if (splitButton != null && splitButton.IsDropDownOpen && e.Source == splitButton)
            {
                if (splitButton.NotifyAccessKeyPressed(e.Key))
                    e.Handled = true;
            }
        }

        /// <summary>
        /// Checks only the entries of Items that are SplitButtonItem instances, in order. The first
        /// case-insensitive match runs, so a later item with the same access key never fires.
        /// </summary>
        private bool NotifyAccessKeyPressed(string keys)
        {
            foreach (var item in Items.OfType<SplitButtonItem>())
            {
                if (item.AccessKey.Equals(keys, StringComparison.CurrentCultureIgnoreCase))
                {
                    ExecuteClick(item);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Every open or close resets HasMouseEnteredPopup. Opening resets FocusIndex and captures
        /// the mouse in SubTree mode, so clicks outside the control are routed here. Closing
        /// releases capture only if this control holds it.
        /// </summary>
        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SplitButton splitButton = (SplitButton)d;
            splitButton.HasMouseEnteredPopup = false;
            if ((bool)e.NewValue)
            {
                splitButton.FocusIndex = -1;
                Mouse.Capture(splitButton, CaptureMode.SubTree);
            }
            else if (splitButton.HasCapture)
            {
                Mouse.Capture(null);
            }
            splitButton.ChangeVisualState(true);
        }

        /// <summary>
        /// Sets one state from each group: Disabled, MouseOver or Normal, then Unfocused,
        /// FocusedDropDown or Focused. The second depends on Selector's IsSelectionActive attached
        /// property.
        /// </summary>
        private void ChangeVisualState(bool useTransitions)
        {
            if (!IsEnabled)
                VisualStateManager.GoToState(this, "Disabled", useTransitions);
            else if (IsMouseOver)
                VisualStateManager.GoToState(this, "MouseOver", useTransitions);
            else
                VisualStateManager.GoToState(this, "Normal", useTransitions);

            if (!GetIsSelectionActive(this))
            {
                VisualStateManager.GoToState(this, "Unfocused", useTransitions);
            }
            else
            {
                if (IsDropDownOpen)
                    VisualStateManager.GoToState(this, "FocusedDropDown", useTransitions);
                else
                    VisualStateManager.GoToState(this, "Focused", useTransitions);
            }
        }

        /// <summary>
        /// The old popup's Closed handler is removed first, so applying a template again leaves no
        /// duplicate handlers. Update then picks a default selection, and the initial state is set
        /// without transitions.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            if (_dropDownPopup != null)
                _dropDownPopup.Closed -= OnPopupClosed;

            _dropDownPopup = GetTemplateChild("PART_Popup") as Popup;

            if (_dropDownPopup != null)
                _dropDownPopup.Closed += OnPopupClosed;

            Update();
            ChangeVisualState(false);
        }

        /// <summary>
        /// With items and no selection, selecting index 0 goes through OnSelectionChanged to fill
        /// the header; with no items nothing happens.
        /// </summary>
        private void Update()
        {
            // If an item has been selected via binding, don't override it
            if (SelectionItem != null)
            {
                return;
            }

            if (Items.Count > 0)
            {
                SelectedIndex = 0;
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var selected = e.AddedItems;
            if (selected.Count > 0)
            {
                // The added item may be a data object or a SplitButtonItem itself, so the
                // generated container is tried first. If the result is not a SplitButtonItem, it
                // becomes null and SetAsTopButton ignores it.
                SplitButtonItem splitButton = (ItemContainerGenerator.ContainerFromItem(selected[0]) ?? selected[0]) as SplitButtonItem;
                SetAsTopButton(splitButton);
            }
        }

        private void SetAsTopButton(SplitButtonItem item)
        {
            // Don't do anything if it's a header item
            if (item == null || item.IsInHeader)
            {
                return;
            }

            // Maps the container back to its entry in Items. For an item that is its own
            // container, this is the item itself.
            object obj = ItemContainerGenerator.ItemFromContainer(item);
            if (obj != null)
            {
                SelectItem(obj, item);
            }
        }

        /// <summary>
        /// Clears the highlight and the keyboard index, so the next open starts with nothing
        /// highlighted.
        /// </summary>
        private void OnPopupClosed(object sender, EventArgs e)
        {
            IsMouseOverPopup = false;
            if (_highlighted != null)
            {
                _highlighted.ShouldHighlightItem(false);
                _highlighted = null;
            }
            FocusIndex = -1;
        }

        /// <summary>
        /// SplitButtonItem and Separator entries are used as they are; any other item is wrapped in
        /// a new SplitButtonItem.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is SplitButtonItem || item is Separator;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new SplitButtonItem();
        }

        internal void NotifySplitButtonItemMouseDown(SplitButtonItem item)
        {
        }

        /// <summary>
        /// ItemContainerStyle targets SplitButtonItem, so separators are excluded and styled
        /// through SeparatorStyleKey instead.
        /// </summary>
        protected override bool ShouldApplyItemContainerStyle(DependencyObject container, object item)
        {
            if (item is Separator)
            {
                return false;
            }

            return base.ShouldApplyItemContainerStyle(container, item);
        }

        internal void NotifySplitButtonItemMouseUp(SplitButtonItem item)
        { 
           ExecuteClick(item);
        }

        /// <summary>
        /// A list item becomes the header selection and then runs its click. A header item runs the
        /// click of the current SelectionItem instead, and with no selection nothing runs. The
        /// stay-open check uses the item that actually ran, so in the header case the selected
        /// item's StaysOpenOnClick decides.
        /// </summary>
        private void ExecuteClick(SplitButtonItem item)
        {
            if (item == null)
            {
                return;
            }

            if (!item.IsInHeader)
            {
                SetAsTopButton(item);
                item.OnClick();
            }
            else if (SelectionItem != null)
            {
                item = SelectionItem;
                item.OnClick();
            }

            if (!ShouldStayOpenOnClick(item))
            {
                Close();
            }
        }

        /// <summary>
        /// All closes go through IsDropDownOpen, so OnIsDropDownOpenChanged releases capture and
        /// updates the visual state.
        /// </summary>
        private void Close()
        {
            if (IsDropDownOpen)
            {
                IsDropDownOpen = false;
            }
        }

        /// <summary>
        /// A UIElement cannot be shown in two places in the visual tree, so UIElement content is
        /// painted into a Rectangle through a VisualBrush sized to its RenderSize. The ItemTemplate
        /// is dropped because the Rectangle is already visual. Other content is passed on as data
        /// with ItemTemplate.
        /// </summary>
        private void SelectItem(object obj, SplitButtonItem item)
        {
            // Don't do anything if we're already on this item
            if (item == _selectedItem)
                return;

            // Unregister old clone
            if (_clonedElement != null)
            {
                _clonedElement.LayoutUpdated -= CloneLayoutUpdated;
                _clonedElement = null;
            }

            item.CheckedBrush = SelectedBrush;
            _clonedElement = item.Content as UIElement;
            _selectedItem = item;

            DataTemplate dataTemplate = ItemTemplate;

            if (_clonedElement != null)
            {
                VisualBrush brush = new VisualBrush(_clonedElement)
                {
                    Stretch = Stretch.None,
                    ViewboxUnits = BrushMappingMode.Absolute,
                    Viewbox = new Rect(_clonedElement.RenderSize),
                    ViewportUnits = BrushMappingMode.Absolute,
                    Viewport = new Rect(_clonedElement.RenderSize),
                };

                DependencyObject parent = VisualTreeHelper.GetParent(_clonedElement);

                // If the control's flow direction differs from that of the content's parent, the
                // brush is mirrored. The matrix maps x to width − x; for example, with width 80, x
                // 10 maps to 70.
                if (FlowDirection != (parent == null ? FlowDirection.LeftToRight : (FlowDirection)parent.GetValue(FlowDirectionProperty)))
                {
                    brush.Transform = new MatrixTransform(new Matrix(-1, 0, 0, 1, _clonedElement.RenderSize.Width, 0));
                }

                Rectangle rectangle = new Rectangle
                {
                    Fill = brush,
                    Width = _clonedElement.RenderSize.Width,
                    Height = _clonedElement.RenderSize.Height
                };

                // RenderSize may still be zero here, so each layout pass of the content resizes
                // the Rectangle through CloneLayoutUpdated.
                _clonedElement.LayoutUpdated += CloneLayoutUpdated;

                obj = rectangle;
                dataTemplate = null;
            }

            // Sets the container last, so SelectionItem is non-null only after the header content
            // is in place.
            SelectionBoxItem = obj;
            SelectionBoxItemTemplate = dataTemplate;
            SelectionItem = item;
        }

        /// <summary>
        /// Keeps the Rectangle and its brush matched to the content's current size.
        /// SelectionBoxItem is the Rectangle built in SelectItem, since the handler is removed
        /// whenever a new selection replaces it.
        /// </summary>
        private void CloneLayoutUpdated(object sender, EventArgs e)
        {
            Rectangle rectangle = (Rectangle)SelectionBoxItem;
            rectangle.Width = _clonedElement.RenderSize.Width;
            rectangle.Height = _clonedElement.RenderSize.Height;
            VisualBrush brush = (VisualBrush)rectangle.Fill;
            brush.Viewbox = new Rect(_clonedElement.RenderSize);
            brush.Viewport = new Rect(_clonedElement.RenderSize);
        }

        /// <summary>
        /// While open: Escape closes, Enter and Space run the highlighted item, and Up and Down
        /// move through the list. While closed: Enter and Space run the header selection and Down
        /// opens the list. Any other key returns unhandled so it keeps routing.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Handled)
                return;

            Key key = e.Key;
            if (IsDropDownOpen)
            {
                switch (key)
                {
                    case Key.Escape:
                    {
                        IsDropDownOpen = false;
                        break;
                    }
                    case Key.Enter:
                    case Key.Space:
                    {
                        ExecuteHighlighted();
                        break;
                    }
                    case Key.Down:
                    {
                        FocusNextItem();
                        break;
                    }
                    case Key.Up:
                    {
                        FocusPriorItem();
                        break;
                    }
                    default:
                    {
                        return;
                    }
                }
            }
            else switch (key)
            {
                case Key.Enter:
                case Key.Space:
                {
                    ExecuteHeader();
                    break;
                }
                case Key.Down:
                {
                    IsDropDownOpen = true;
                    break;
                }
                default:
                {
                    return;
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// With nothing highlighted, ExecuteClick returns at once and the list stays open.
        /// </summary>
        private void ExecuteHighlighted()
        {
            SplitButtonItem item = _highlighted;
            ExecuteClick(item);
        }

        private void ExecuteHeader()
        {
            SplitButtonItem item = _selectedItem;
            ExecuteClick(item);
        }

        /// <summary>
        /// Counts only SplitButtonItem entries, so separators are skipped. Past the last item
        /// nothing matches and nothing changes; for example, with three items and FocusIndex 2, the
        /// target 3 is not found and the index stays 2.
        /// </summary>
        private void FocusNextItem()
        {
            int focusIndex = FocusIndex;
            focusIndex++;
            int num = 0;
            foreach (SplitButtonItem item in Items.OfType<SplitButtonItem>())
            {
                if (num == focusIndex)
                {
                    if (_highlighted != null && _highlighted != item)
                    {
                        _highlighted.ShouldHighlightItem(false);
                    }
                    item.ShouldHighlightItem(true);
                    item.Focus();
                    FocusIndex = focusIndex;
                    break;
                }
                num++;
            }
        }

        /// <summary>
        /// Moving up from index 0, or from -1 when nothing is focused, closes the list instead of
        /// wrapping around.
        /// </summary>
        private void FocusPriorItem()
        {
            int focusIndex = FocusIndex;
            focusIndex--;

            if (focusIndex < 0)
            {
                Close();
                return;
            }

            int num = 0;
            foreach (SplitButtonItem item in Items.OfType<SplitButtonItem>())
            {
                if (num == focusIndex)
                {
                    if (_highlighted != null && _highlighted != item)
                    {
                        _highlighted.ShouldHighlightItem(false);
                    }
                    item.ShouldHighlightItem(true);
                    item.Focus();
                    FocusIndex = focusIndex;
                    break;
                }
                num++;
            }
        }

        /// <summary>
        /// Syncs the keyboard index with the item under the mouse, so arrow keys continue from it.
        /// IndexOf gives -1 for a container not held directly in Items, so the next Down starts at
        /// the first item.
        /// </summary>
        internal void NotifyOfHighlight(SplitButtonItem item)
        {
            if (item.IsInHeader) return;

            _highlighted = item;
            FocusIndex = Items.OfType<SplitButtonItem>().ToList().IndexOf(_highlighted);
        }
    }
}
