/*
 * Implements a header control with a drop-down popup that opens and closes as the two-way
 * IsDropDownOpen property changes. The template's PART_Popup is attached in OnApplyTemplate, and
 * its Opened, Closed and focus events feed back into the property. A static set of open instances
 * lets one application-wide focus class handler close each open drop-down when focus lands outside
 * its popup, unless the mouse is over the popup or StaysOpen is set. While open, the control also
 * closes when its window moves. Keyboard input runs the header button's command, opens the
 * drop-down, moves focus into it, or closes it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace PelsaVik.WindowsPresentation.Controls;

/// <summary>
/// If the template has no popup of this type, the field stays null and opening or closing only
/// changes the property and visual state.
/// </summary>
[TemplatePart(Name = "PART_Popup", Type = typeof(LocationAwarePopup))]
public class SplitPopup : HeaderedContentControl
{
    /// <summary>
    /// The default is a third of the primary screen height, read once when the type is initialized,
    /// so 1080 pixels gives 360; nothing in this class reads the value.
    /// </summary>
    public static readonly DependencyProperty MaxDropDownHeightProperty =
        DependencyProperty.Register(nameof(MaxDropDownHeight), typeof(double), typeof(SplitPopup), new PropertyMetadata(SystemParameters.PrimaryScreenHeight / 3));

    /// <summary>
    /// Two-way by default so a bound source sees the popup closing on its own; the callback opens
    /// or closes the popup and refreshes the visual state.
    /// </summary>
    public static readonly DependencyProperty IsDropDownOpenProperty =
        DependencyProperty.Register(nameof(IsDropDownOpen), typeof(bool), typeof(SplitPopup), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsDropDownOpenChanged));

    /// <summary>
    /// When true, focus moving outside keeps the drop-down open and lost keyboard focus is marked
    /// handled.
    /// </summary>
    public static readonly DependencyProperty StaysOpenProperty =
        DependencyProperty.Register(nameof(StaysOpen), typeof(bool), typeof(SplitPopup), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    /// <summary>
    /// Holds each instance between OpenPopup and ClosePopup so the static focus handler can reach
    /// them; instances stay referenced while listed.
    /// </summary>
    private static readonly HashSet<SplitPopup> OpenInstances = new();

    private Popup _dropDownPopup;
    /// <summary>
    /// Weak, so the subscribed window can be found to unsubscribe without this control keeping it
    /// alive.
    /// </summary>
    private WeakReference<Window> _windowRef;

    static SplitPopup()
    {
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitPopup), new FrameworkPropertyMetadata(typeof(SplitPopup)));

        // Class handler on every UIElement, so open instances see focus moves anywhere in the app,
        // not just inside themselves.
        EventManager.RegisterClassHandler(typeof(UIElement), Keyboard.PreviewGotKeyboardFocusEvent, new KeyboardFocusChangedEventHandler(OnAnyPreviewGotKeyboardFocus));
    }

    public SplitPopup()
    {

        // The SplitPopup calls Focus on itself when the user clicks it, this is a problem in datagrids in particular
        // because the underlying datagrid will lose focus, when the user then starts typing it will create a new editing
        // element. But because we're already inside an editing element that is disapperaing, it can crash the program.
        MouseLeftButtonUp += (sender, args) =>
        {
            args.Handled = true;
        };
    }

    public static string ButtonStyleKey => "SplitPopup_ButtonStyle";

    public static string ToggleButtonStyleKey => "SplitPopup_ToggleButtonStyle";

    [Bindable(true)]
    [Category("Layout"), TypeConverter(typeof(LengthConverter))]
    public double MaxDropDownHeight
    {
        get { return (double)GetValue(MaxDropDownHeightProperty); }
        set { SetValue(MaxDropDownHeightProperty, value); }
    }

    [Bindable(true)]
    [Browsable(false), Category("Appearance")]
    public bool IsDropDownOpen
    {
        get { return (bool)GetValue(IsDropDownOpenProperty); }
        set { SetValue(IsDropDownOpenProperty, value); }
    }

    [Bindable(true)]
    [Browsable(false), Category("Appearance")]
    public bool StaysOpen
    {
        get { return (bool)GetValue(StaysOpenProperty); }
        set { SetValue(StaysOpenProperty, value); }
    }

    private static void OnAnyPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Iterates a copy so instances added or removed during the loop don't break enumeration;
        // the preview event tunnels, so this can run for several elements per focus change.
        foreach (var splitPopup in new List<SplitPopup>(OpenInstances))
        {
            splitPopup.OnPreviewGotKeyboardFocus(sender, e);
        }
    }

    private void OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // Deferred so the close decision happens after the focus change instead of inside its
        // preview; e.NewFocus is captured from the event.
        Dispatcher.BeginInvoke(() =>
        {
            if (IsDropDownOpen && _dropDownPopup != null && !IsWithinPopup(e.NewFocus as DependencyObject))
            {
                // Keeps the drop-down open when the mouse is over the popup, as when clicking into
                // something outside the popup's tree, or when StaysOpen is true; otherwise it
                // closes.
                IsDropDownOpen = _dropDownPopup.IsMouseOver || StaysOpen;
            }
        });
    }

    /// <summary>
    /// Walks up through visual parents for visuals and logical parents otherwise, returning true
    /// when a parent is the popup's Child and false when the chain ends; a popup with no Child
    /// contains nothing.
    /// </summary>
    private bool IsWithinPopup(DependencyObject element)
    {
        var popupRoot = _dropDownPopup.Child;
        if (popupRoot == null)
        {
            return false;
        }

        while (true)
        {
            if (element == null)
            {
                return false;
            }

            var traverseElement = element is Visual or System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);
            if (traverseElement == popupRoot)
            {
                return true;
            }

            element = traverseElement;
        }
    }

    private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        var splitPopup = (SplitPopup)d;
        if ((bool)e.NewValue)
        {
            splitPopup.OpenPopup();
        }
        else
        {
            splitPopup.ClosePopup();
        }

        // Runs for both opening and closing so the focus state can switch between Focused and
        // FocusedDropDown.
        splitPopup.ChangeVisualState(true);
    }

    /// <summary>
    /// Setting IsOpen to false raises Closed, which sets IsDropDownOpen false through
    /// OnPopupClosed, so this may run twice; removing an absent entry or an unattached handler
    /// changes nothing.
    /// </summary>
    private void ClosePopup()
    {
        if (_dropDownPopup != null)
        {
            _dropDownPopup.IsOpen = false;
            OpenInstances.Remove(this);

            StopListeningForWindowMovement();
        }
    }

    private void StopListeningForWindowMovement()
    {
        // If the window was already collected there is nothing left to unsubscribe.
        if (_windowRef != null && _windowRef.TryGetTarget(out var window))
        {
            window.LocationChanged -= OnWindowMoved;
        }
    }

    private void OpenPopup()
    {
        if (_dropDownPopup != null)
        {
            // To update the layout of the popup when it isn't the first time it is opened.
            _dropDownPopup.InvalidateMeasure();

            // Raises Opened, which moves keyboard focus into the popup.
            _dropDownPopup.IsOpen = true;
            OpenInstances.Add(this);

            TryListeningForWindowMovement();
        }
    }

    private void TryListeningForWindowMovement()
    {
        // Without a host window no move tracking is set up, and the drop-down only closes through
        // focus, keys or the popup itself.
        var window = Window.GetWindow(this);
        if (window != null)
        {
            _windowRef = new WeakReference<Window>(window);

            window.LocationChanged += OnWindowMoved;
        }
    }

    /// <summary>
    /// Closes rather than leaving the popup at a position computed for the old window location.
    /// </summary>
    private void OnWindowMoved(object sender, EventArgs e)
    {
        ClosePopup();
    }

    /// <summary>
    /// Does nothing when focus is already inside; otherwise focuses the element predicted below the
    /// popup's child, posted at Send priority to run ahead of other queued work.
    /// </summary>
    private void SetFocusInPopup()
    {
        if (_dropDownPopup != null && !_dropDownPopup.IsKeyboardFocusWithin)
        {
            var popupChild = _dropDownPopup.Child;
            if (popupChild != null)
            {
                Dispatcher.BeginInvoke(() =>
                {
                    if (popupChild.PredictFocus(FocusNavigationDirection.Down) is UIElement focusChild)
                    {
                        focusChild.Focus();
                    }
                }, DispatcherPriority.Send);
            }
        }
    }

    /// <summary>
    /// Picks one state from the enabled and mouse set and one from the focus set, so a focused,
    /// hovered control with an open drop-down goes to MouseOver and FocusedDropDown.
    /// </summary>
    private void ChangeVisualState(bool useTransitions)
    {
        if (!IsEnabled)
        {
            VisualStateManager.GoToState(this, "Disabled", useTransitions);
        }
        else if (IsMouseOver)
        {
            VisualStateManager.GoToState(this, "MouseOver", useTransitions);
        }
        else
        {
            VisualStateManager.GoToState(this, "Normal", useTransitions);
        }

        if (IsFocused || IsKeyboardFocusWithin)
        {
            if (IsDropDownOpen)
            {
                VisualStateManager.GoToState(this, "FocusedDropDown", useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, "Focused", useTransitions);
            }
        }
        else
        {
            VisualStateManager.GoToState(this, "Unfocused", useTransitions);
        }
    }

    private void Close()
    {
        // Writes only when open, so a closed control's property is left untouched.
        if (IsDropDownOpen)
        {
            IsDropDownOpen = false;
        }
    }

    private void ExecuteHeader()
    {
        // Only a ButtonBase header with a command is run, with its CommandParameter, and only if
        // CanExecute allows it; Click handlers are not raised.
        if (Header is ButtonBase button && button.Command != null)
        {
            var cmdParam = button.CommandParameter;
            var command = button.Command;
            if (command.CanExecute(cmdParam))
            {
                command.Execute(cmdParam);
            }
        }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        if (e.Handled)
        {
            return;
        }

        var key = e.Key;

        // When closed, Enter and Space run the header command and Down opens; when open, Escape
        // closes and Down moves focus into the popup.
        if (!IsDropDownOpen)
        {
            switch (key)
            {
                case Key.Enter:
                case Key.Space:
                    ExecuteHeader();
                    break;

                case Key.Down:
                    IsDropDownOpen = true;
                    break;

                default:
                    // Keys that aren't handled return before the key is marked handled, so they
                    // keep routing.
                    return;
            }
        }
        else
        {
            switch (key)
            {
                case Key.Escape:
                    Close();
                    SetFocusOnHeader();
                    break;

                case Key.Down:
                    SetFocusInPopup();
                    break;

                default:
                    return;
            }
        }

        e.Handled = true;
    }

    private void SetFocusOnHeader()
    {
        // Focuses the element predicted to the right of this control, at Send priority.
        Dispatcher.BeginInvoke(() =>
        {
            if (PredictFocus(FocusNavigationDirection.Right) is UIElement focus)
            {
                focus.Focus();
            }
        }, DispatcherPriority.Send);
    }

    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // Detaches handlers from the previous template's popup so only the current one feeds this
        // control.
        if (_dropDownPopup != null)
        {
            UnregisterPopup();
        }

        _dropDownPopup = GetTemplateChild("PART_Popup") as LocationAwarePopup;

        if (_dropDownPopup != null)
        {
            RegisterPopup();
        }

        // Change visual states but without transitions, so it doesn't look like they are
        // animating into place.
        ChangeVisualState(false);
    }

    private void UnregisterPopup()
    {
        _dropDownPopup.Closed -= OnPopupClosed;
        _dropDownPopup.Opened -= OnPopupOpened;
        FocusManager.RemoveLostFocusHandler(_dropDownPopup, PopupLostFocus);
        Keyboard.RemoveLostKeyboardFocusHandler(_dropDownPopup, PopupLostKeyboardFocus);
    }

    /// <summary>
    /// Besides hooking events, brings a newly templated popup into line with the current
    /// IsDropDownOpen value.
    /// </summary>
    private void RegisterPopup()
    {
        _dropDownPopup.Closed += OnPopupClosed;
        _dropDownPopup.Opened += OnPopupOpened;
        FocusManager.AddLostFocusHandler(_dropDownPopup, PopupLostFocus);
        Keyboard.AddLostKeyboardFocusHandler(_dropDownPopup, PopupLostKeyboardFocus);

        if (IsDropDownOpen)
        {
            OpenPopup();
        }
        else
        {
            ClosePopup();
        }
    }

    private void PopupLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        // With no new focus target the popup is closed and focus moved; the checks below still
        // run, and usually return because the popup is no longer open.
        if (e.NewFocus == null)
        {
            // Focus was lost to some element that is not inside the app, probably moved to another window or something.
            ClosePopup();
            SetFocusOnHeader();
        }

        // Focus still inside the popup, or StaysOpen, marks the event handled and leaves
        // everything as is.
        if (_dropDownPopup.IsKeyboardFocusWithin || StaysOpen)
        {
            e.Handled = true;
            return;
        }

        if (!_dropDownPopup.IsOpen)
        {
            return;
        }

        if (IsInsideOtherPopup(e.NewFocus as DependencyObject))
        {
            // A popup may be open as a result of a control embedded inside the current popup.
            e.Handled = true;
        }
        else
        {
            // Keep at least one element focused at all times by moving focus on within the popup.
            _dropDownPopup.Child.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }
    }

    /// <summary>
    /// True when any ancestor is a ContentControl templated by a SplitPopup, this instance
    /// included; the walk uses the same visual or logical parent choice as IsWithinPopup.
    /// </summary>
    private static bool IsInsideOtherPopup(DependencyObject element)
    {
        while (true)
        {
            if (element == null)
            {
                return false;
            }

            var visualParent = element is Visual or System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(element)
                : LogicalTreeHelper.GetParent(element);

            // Unfortunately there is no public api for a control to detect that it is in a popup,
            // so we do this hacky check.
            if (visualParent is ContentControl { TemplatedParent: SplitPopup })
            {
                return true;
            }

            element = visualParent;
        }
    }

    private void OnPopupOpened(object sender, EventArgs e)
    {
        // Can't easily set focus until after it has become visible, post to the dispatcher.
        SetFocusInPopup();
    }

    private void PopupLostFocus(object sender, RoutedEventArgs e)
    {
        // Only close when focus leaves the window.
        if (!_dropDownPopup.IsKeyboardFocusWithin)
        {
            Close();
        }
    }

    private void OnPopupClosed(object sender, EventArgs e)
    {
        // Whatever closes the popup, the property follows, which also runs ClosePopup and updates
        // visual state through the change callback.
        IsDropDownOpen = false;
    }

    protected override void OnHeaderChanged(object oldHeader, object newHeader)
    {
        // Button and ToggleButton are separate types, so each gets its own style key; other
        // headers keep their style. Setting the local Style replaces any style given on the
        // header, and a missing resource leaves it unchanged.
        if (newHeader is Button button)
        {
            if (TryFindResource(ButtonStyleKey) is { } style)
            {
                button.SetValue(FrameworkElement.StyleProperty, style);
            }
        }
        else if (newHeader is ToggleButton toggleButton)
        {
            if (TryFindResource(ToggleButtonStyleKey) is { } style)
            {
                toggleButton.SetValue(FrameworkElement.StyleProperty, style);
            }
        }

        base.OnHeaderChanged(oldHeader, newHeader);
    }
}
