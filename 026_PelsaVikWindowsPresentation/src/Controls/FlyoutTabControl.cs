/*
 * A tab control whose content area can sit either docked beside the tabs or floating as an
 * overlay, and can be expanded or collapsed. IsInOverlayMode decides which template host holds
 * PART_ContentContainer, and each change moves that element between the expanding and overlay
 * hosts. IsExpanded drives the Layout visual state, the lock toggle and the IsExpanded flag of
 * every FlyoutTabItem. Header clicks, the lock button, Space/Enter, presses elsewhere in the
 * window and window deactivation all work by setting these two properties. Moves only take effect
 * after OnApplyTemplate has found the hosts; before that the move methods return early.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PelsaVik.WindowsPresentation.Controls;

/// <summary>
/// The two host parts must be a Decorator or a Panel for AddChild and RemoveChild to move the
/// container; any other element type is left untouched.
/// </summary>
[TemplatePart(Name = "PART_ExpandingHost", Type = typeof(FrameworkElement))]
[TemplatePart(Name = "PART_OverlayHost", Type = typeof(FrameworkElement))]
[TemplatePart(Name = "PART_ContentContainer", Type = typeof(FrameworkElement))]
[TemplatePart(Name = "PART_HeaderPanel", Type = typeof(TabPanel))]
[TemplatePart(Name = "PART_SnappedLock", Type = typeof(ToggleButton))]
[TemplateVisualState(Name = "Expanded", GroupName = "Layout")]
[TemplateVisualState(Name = "Collapsed", GroupName = "Layout")]
public class FlyoutTabControl : TabControl
{
    /// <summary>
    /// Setting this moves the content container between hosts through OnOverlayModeChanged.
    /// OnApplyTemplate resets it to false unless AllowOverlayMode is also true.
    /// </summary>
    public static readonly DependencyProperty IsInOverlayModeProperty =
        DependencyProperty.Register(nameof(IsInOverlayMode), typeof(bool), typeof(FlyoutTabControl),
            new PropertyMetadata(false, OnOverlayModeChanged));

    /// <summary>
    /// Defaults to true, so the control starts open unless OnApplyTemplate starts it in overlay
    /// mode.
    /// </summary>
    public static readonly DependencyProperty IsExpandedProperty =
        DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(FlyoutTabControl),
            new PropertyMetadata(true, OnIsExpandedChanged));

    /// <summary>
    /// This class only ever clears it, when AllowOverlayMode is turned off.
    /// </summary>
    public static readonly DependencyProperty IsOverlayingProperty =
        DependencyProperty.Register(nameof(IsOverlaying), typeof(bool), typeof(FlyoutTabControl),
            new PropertyMetadata(false));

    public static readonly DependencyProperty ContentSizeProperty =
        DependencyProperty.Register(nameof(ContentSize), typeof(double), typeof(FlyoutTabControl),
            new PropertyMetadata(250.0));

    /// <summary>
    /// Read once in OnApplyTemplate, so changing it later neither shows nor wires the lock until
    /// the template is applied again.
    /// </summary>
    public static readonly DependencyProperty ShowSnappedLockProperty =
        DependencyProperty.Register(nameof(ShowSnappedLock), typeof(bool), typeof(FlyoutTabControl),
            new PropertyMetadata(false));

    public static readonly DependencyProperty TabHeaderVerticalAlignmentProperty =
        DependencyProperty.Register(nameof(TabHeaderVerticalAlignment), typeof(VerticalAlignment),
            typeof(FlyoutTabControl),
            new FrameworkPropertyMetadata(VerticalAlignment.Top, FrameworkPropertyMetadataOptions.AffectsRender));

    public static readonly DependencyProperty LockToolTipProperty =
        DependencyProperty.Register(nameof(LockToolTip), typeof(string), typeof(FlyoutTabControl),
            new PropertyMetadata(null!));

    /// <summary>
    /// Turning this off forces both overlay flags to false, which docks the content again through
    /// OnOverlayModeChanged.
    /// </summary>
    public static readonly DependencyProperty AllowOverlayModeProperty =
        DependencyProperty.Register(nameof(AllowOverlayMode), typeof(bool), typeof(FlyoutTabControl),
            new PropertyMetadata(false, OnAllowOverlayModeChanged));

    /// <summary>
    /// Consulted only when overlay mode is not allowed: a click on the selected header of an
    /// expanded control then collapses it.
    /// </summary>
    public static readonly DependencyProperty AllowCollapseOnSelectedTabClickProperty =
        DependencyProperty.Register(nameof(AllowCollapseOnSelectedTabClick), typeof(bool), typeof(FlyoutTabControl),
            new PropertyMetadata(true));

    /// <summary>
    /// Null until OnApplyTemplate runs, which SetToExpand and SetToOverlay check before moving
    /// anything.
    /// </summary>
    private FrameworkElement _contentContainer = null!;

    private FrameworkElement _expandingHost = null!;

    private FrameworkElement _overlayHost = null!;

    /// <summary>
    /// Nullable because the template may have no PART_SnappedLock.
    /// </summary>
    private ToggleButton? _snapLock;

    /// <summary>
    /// Defaults for this type: tabs docked on the left and content stretched horizontally.
    /// </summary>
    static FlyoutTabControl()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(FlyoutTabControl),
            new FrameworkPropertyMetadata(typeof(FlyoutTabControl)));
        HorizontalContentAlignmentProperty.OverrideMetadata(typeof(FlyoutTabControl),
            new FrameworkPropertyMetadata(HorizontalAlignment.Stretch));
        TabStripPlacementProperty.OverrideMetadata(typeof(FlyoutTabControl),
            new FrameworkPropertyMetadata(Dock.Left));
    }

    public bool AllowCollapseOnSelectedTabClick
    {
        get => (bool)GetValue(AllowCollapseOnSelectedTabClickProperty);
        set => SetValue(AllowCollapseOnSelectedTabClickProperty, value);
    }

    public bool AllowOverlayMode
    {
        get => (bool)GetValue(AllowOverlayModeProperty);
        set => SetValue(AllowOverlayModeProperty, value);
    }

    public string LockToolTip
    {
        get => (string)GetValue(LockToolTipProperty);
        set => SetValue(LockToolTipProperty, value);
    }

    public VerticalAlignment TabHeaderVerticalAlignment
    {
        get => (VerticalAlignment)GetValue(TabHeaderVerticalAlignmentProperty);
        set => SetValue(TabHeaderVerticalAlignmentProperty, value);
    }

    public bool ShowSnappedLock
    {
        get => (bool)GetValue(ShowSnappedLockProperty);
        set => SetValue(ShowSnappedLockProperty, value);
    }

    public bool IsInOverlayMode
    {
        get => (bool)GetValue(IsInOverlayModeProperty);
        set => SetValue(IsInOverlayModeProperty, value);
    }

    public bool IsExpanded
    {
        get => (bool)GetValue(IsExpandedProperty);
        set => SetValue(IsExpandedProperty, value);
    }

    public bool IsOverlaying
    {
        get => (bool)GetValue(IsOverlayingProperty);
        set => SetValue(IsOverlayingProperty, value);
    }

    public double ContentSize
    {
        get => (double)GetValue(ContentSizeProperty);
        set => SetValue(ContentSizeProperty, value);
    }

    /// <summary>
    /// Only switching off has an effect; switching on keeps the current mode until something sets
    /// IsInOverlayMode.
    /// </summary>
    private static void OnAllowOverlayModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var flyoutControl = (FlyoutTabControl)d;
        if (!(bool)e.NewValue)
        {
            flyoutControl.IsInOverlayMode = false;
            flyoutControl.IsOverlaying = false;
        }
    }

    private static void OnOverlayModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var flyoutControl = (FlyoutTabControl)d;
        if ((bool)e.NewValue) flyoutControl.SetToOverlay();
        else flyoutControl.SetToExpand();
    }

    /// <summary>
    /// The Parent check makes repeated calls do nothing. When overlay mode is allowed, a checked
    /// lock means docked; otherwise the lock mirrors IsExpanded.
    /// </summary>
    private void SetToExpand()
    {
        if (_contentContainer == null)
            return;
        if (_contentContainer.Parent == _expandingHost)
            return;
        // Removing first matters because WPF throws when an element that still has a parent is
        // added to another one.
        RemoveChild(_overlayHost, _contentContainer);
        AddChild(_expandingHost, _contentContainer);
        if (AllowOverlayMode)
        {
            if (_snapLock != null)
                _snapLock.IsChecked = true;
        }
        else if (_snapLock != null)
        {
            _snapLock.IsChecked = IsExpanded;
        }
    }

    /// <summary>
    /// In overlay mode the lock is always unchecked, meaning not docked.
    /// </summary>
    private void SetToOverlay()
    {
        if (_contentContainer == null)
            return;
        if (_contentContainer.Parent == _overlayHost)
            return;
        RemoveChild(_expandingHost, _contentContainer);
        AddChild(_overlayHost, _contentContainer);
        if (_snapLock != null)
            _snapLock.IsChecked = false;
    }

    /// <summary>
    /// A Decorator drops whatever single child it holds; a Panel removes only this child.
    /// </summary>
    private static void RemoveChild(FrameworkElement element, FrameworkElement child)
    {
        if (element is Decorator decorator)
            decorator.Child = null;
        else if (element is Panel panel)
            panel.Children.Remove(child);
    }

    private static void AddChild(FrameworkElement element, FrameworkElement child)
    {
        if (element is Decorator decorator)
            decorator.Child = child;
        else if (element is Panel panel)
            panel.Children.Add(child);
    }

    /// <summary>
    /// On expand, the state change runs before SetFocusOnToolbar. Both branches end by copying the
    /// new value onto every FlyoutTabItem.
    /// </summary>
    private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var flyoutControl = (FlyoutTabControl)d;
        if ((bool)e.NewValue)
        {
            VisualStateManager.GoToState(flyoutControl, "Expanded", true);
            flyoutControl.SetFocusOnToolbar();
            flyoutControl.SetExpandedState(true);
        }
        else
        {
            VisualStateManager.GoToState(flyoutControl, "Collapsed", true);
            flyoutControl.SetExpandedState(false);
        }

        SetTabLayout(flyoutControl);
    }

    /// <summary>
    /// When overlay is allowed, the lock means docked versus overlay instead of open versus closed,
    /// and SetToExpand and SetToOverlay set it.
    /// </summary>
    private void SetExpandedState(bool isExpanded)
    {
        if (AllowOverlayMode)
            return;
        if (_snapLock != null)
            _snapLock.IsChecked = isExpanded;
    }

    /// <summary>
    /// Only an open overlay takes focus, moving it to the first focusable element inside the
    /// selected content.
    /// </summary>
    private void SetFocusOnToolbar()
    {
        if (!IsExpanded || !IsInOverlayMode)
            return;
        if (SelectedContent is UIElement selectedContent)
            selectedContent.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
    }

    /// <summary>
    /// Example: AllowOverlayMode false with IsInOverlayMode true from markup resets the mode to
    /// false and docks the content, keeping IsExpanded. With both true the control starts collapsed
    /// in the overlay host.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        _expandingHost = this.GetTemplateChild<FrameworkElement>("PART_ExpandingHost");
        _overlayHost = this.GetTemplateChild<FrameworkElement>("PART_OverlayHost");
        _contentContainer = this.GetTemplateChild<FrameworkElement>("PART_ContentContainer");
        _snapLock = this.GetTemplateChild<ToggleButton>("PART_SnappedLock");
        if (_snapLock != null)
        {
            if (ShowSnappedLock)
            {
                _snapLock.Click += OnLockClicked;
                _snapLock.Visibility = Visibility.Visible;
            }
            else
            {
                _snapLock.Visibility = Visibility.Collapsed;
            }
        }

        if (AllowOverlayMode && IsInOverlayMode)
        {
            IsExpanded = false;
            SetToOverlay();
        }
        else
        {
            IsInOverlayMode = false;
            SetToExpand();
        }

        // No transition here, because this is the initial state and not a user change.
        VisualStateManager.GoToState(this, IsExpanded ? "Expanded" : "Collapsed", false);
        SetTabLayout(this);
        var panel = this.GetTemplateChild<TabPanel>("PART_HeaderPanel");
        // handledEventsToo is true, so presses already handled by the tab items still reach
        // HandleExpansion.
        panel?.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(HandleExpansion), true);

        // The window is found only if the control is already inside one when the template is
        // applied. Its events close an open overlay.
        var parentWindow = Window.GetWindow(this);
        if (parentWindow != null)
        {
            parentWindow.Deactivated += ParentWindowDeactivated;
            Mouse.AddPreviewMouseDownHandler(parentWindow, HandleWindowMouseDown);
        }
    }

    /// <summary>
    /// Click fires after the toggle has flipped IsChecked. With overlay allowed, checked expands
    /// and docks, and unchecked floats the content without changing expansion. Otherwise the lock
    /// sets expansion directly.
    /// </summary>
    private void OnLockClicked(object sender, RoutedEventArgs e)
    {
        if (AllowOverlayMode)
        {
            if (_snapLock!.IsChecked!.GetValueOrDefault())
            {
                IsExpanded = true;
                IsInOverlayMode = false;
            }
            else
            {
                IsInOverlayMode = true;
            }
        }
        else
        {
            if (_snapLock!.IsChecked!.GetValueOrDefault())
                IsExpanded = true;
            else
                IsExpanded = false;
        }
    }

    /// <summary>
    /// Closes an open overlay when the press lands outside the control; presses over the control
    /// are left to HandleExpansion.
    /// </summary>
    private void HandleWindowMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (!IsExpanded || !IsInOverlayMode || IsMouseOver)
            return;
        IsExpanded = false;
    }

    /// <summary>
    /// Any deactivation in overlay mode collapses; if the control is already collapsed, this
    /// changes nothing.
    /// </summary>
    private void ParentWindowDeactivated(object? sender, EventArgs e)
    {
        if (!IsInOverlayMode)
            return;
        IsExpanded = false;
    }

    /// <summary>
    /// The first press of a double click arrives with ClickCount 1, so case 1 runs before case 2. A
    /// single click on the selected header of an open overlay closes it; otherwise the control
    /// expands unless the clicked tab item opts out.
    /// </summary>
    private void HandleExpansion(object sender, MouseButtonEventArgs e)
    {
        switch (e.ClickCount)
        {
            case 1:
                if (AllowOverlayMode)
                {
                    if (IsExpanded && IsInOverlayMode && IsButtonEventInSelectedHeader(e))
                        IsExpanded = false;
                    else if (!PreventsExpansionOnClick(e))
                        IsExpanded = true;
                }
                else
                {
                    if (IsExpanded && AllowCollapseOnSelectedTabClick && IsButtonEventInSelectedHeader(e))
                        IsExpanded = false;
                    else if (!PreventsExpansionOnClick(e))
                        IsExpanded = true;
                }

                break;
            // With overlay allowed, a double click on the selected header toggles docked and
            // overlay. For a FlyoutContainer it also forces the control open and snaps to Expanded
            // without animation.
            case 2:
                if (!AllowOverlayMode || !IsButtonEventInSelectedHeader(e))
                    break;
                if (_contentContainer is FlyoutContainer)
                {
                    IsInOverlayMode = !IsInOverlayMode;
                    IsExpanded = true;
                    VisualStateManager.GoToState(this, "Expanded", false);
                }
                else
                {
                    IsInOverlayMode = !IsInOverlayMode;
                }

                break;
        }
    }

    /// <summary>
    /// False whenever the selected item is not itself a FlyoutTabItem, so header clicks then never
    /// collapse.
    /// </summary>
    private bool IsButtonEventInSelectedHeader(MouseButtonEventArgs e)
    {
        var selectedItem = SelectedItem as FlyoutTabItem;
        return selectedItem != null && selectedItem.IsMouseEventWithinHeader(e);
    }

    /// <summary>
    /// Walks up from the element under the pointer to the nearest FlyoutTabItem. A source that is
    /// not a DependencyObject, or one with no such ancestor, never blocks expansion.
    /// </summary>
    private bool PreventsExpansionOnClick(MouseButtonEventArgs e)
    {
        var flyoutTabItem = e.OriginalSource is DependencyObject source
            ? TreeHelper.TryFindParent<FlyoutTabItem>(source)
            : null;
        return flyoutTabItem != null && flyoutTabItem.PreventsExpansionOnClick;
    }

    private bool IsKeyboardEventInSelectedHeader(KeyboardEventArgs e)
    {
        var selectedItem = SelectedItem as FlyoutTabItem;
        return selectedItem != null && selectedItem.IsKeyboardEventWithinHeader(e);
    }

    /// <summary>
    /// Called after expansion, selection and item changes and on template application, so that
    /// every FlyoutTabItem keeps the control's IsExpanded.
    /// </summary>
    private static void SetTabLayout(FlyoutTabControl control)
    {
        foreach (var flyoutTabItem in control.Items.OfType<FlyoutTabItem>())
            flyoutTabItem.IsExpanded = control.IsExpanded;
    }

    /// <summary>
    /// Space or Enter on the selected header toggles expansion only in overlay mode. The key is
    /// marked handled before base runs, so base sees it as handled.
    /// </summary>
    protected override void OnKeyUp(KeyEventArgs e)
    {
        if (!e.Handled && (e.Key == Key.Space || e.Key == Key.Enter) && IsInOverlayMode &&
            IsKeyboardEventInSelectedHeader(e))
        {
            IsExpanded = !IsExpanded;
            e.Handled = true;
        }

        base.OnKeyUp(e);
    }

    protected override void OnSelectionChanged(SelectionChangedEventArgs e)
    {
        base.OnSelectionChanged(e);
        SetTabLayout(this);
    }

    protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
    {
        base.OnItemsChanged(e);
        SetTabLayout(this);
    }

    /// <summary>
    /// Generated containers start with the current expansion, so they match before the next
    /// SetTabLayout pass.
    /// </summary>
    protected override DependencyObject GetContainerForItemOverride()
    {
        return new FlyoutTabItem
        {
            IsExpanded = IsExpanded
        };
    }

    protected override bool IsItemItsOwnContainerOverride(object item)
    {
        return item is FlyoutTabItem;
    }
}
