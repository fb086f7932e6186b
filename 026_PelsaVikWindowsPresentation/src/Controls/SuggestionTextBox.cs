/*
 * A WPF items control that pairs an editable text box with a drop-down list of suggestions taken
 * from its Items. OnApplyTemplate caches the two template parts and hooks focus tracking on the
 * text box. Text changes update hint visibility and raise TextCleared, and SelectedSuggestion
 * changes scroll the list and raise SuggestionChanged. CheckToShowSuggestions recomputes
 * ShowSuggestions after item, focus and key events. Arrow keys move the selection, and Enter, a
 * double-click on a list item or SelectSuggestionCommand complete it, raising SelectionSelected
 * and closing the drop-down, while MeasureOverride derives the drop-down's offset and width from
 * DropDownPadding.
 */
namespace PelsaVik.WindowsPresentation.Controls;

using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using PelsaVik.WindowsPresentation.Data;

/// <summary>
/// Both parts are looked up by name in OnApplyTemplate, and a template without one leaves the
/// matching field null; TryScrollingIntoView checks _listBox and TextBoxFocusChange uses a
/// null-conditional on _textBox.
/// </summary>
[TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
[TemplatePart(Name = "PART_ListBox", Type = typeof(ListBox))]
public class SuggestionTextBox : HeaderedItemsControl
{
    /// <summary>
    /// Raised from OnSelectedChanged, with this control as source, on every change of
    /// SelectedSuggestion, including changes to null caused by arrow navigation.
    /// </summary>
    public static readonly RoutedEvent SuggestionChangedEvent =
        EventManager.RegisterRoutedEvent("SuggestionChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SuggestionTextBox));

    /// <summary>
    /// Raised only by CompleteSelection, so it follows Enter, a list-item double-click completed by
    /// its button release, or SelectSuggestionCommand with an item found in Items.
    /// </summary>
    public static readonly RoutedEvent SelectionSelectedEvent =
        EventManager.RegisterRoutedEvent("SelectionSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SuggestionTextBox));

    /// <summary>
    /// Raised only when Text goes from a non-empty string to null or empty; a change from null to
    /// empty raises nothing.
    /// </summary>
    public static readonly RoutedEvent TextClearedEvent =
        EventManager.RegisterRoutedEvent("TextCleared", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SuggestionTextBox));

    /// <summary>
    /// Read-only keys: the two commands are assigned once in the instance constructor through
    /// private setters, so a template can bind to them but outside code cannot replace them.
    /// </summary>
    private static readonly DependencyPropertyKey SelectSuggestionCommandPropertyKey =
        DependencyProperty.RegisterReadOnly("SelectSuggestionCommand", typeof(ICommand),
            typeof(SuggestionTextBox), new PropertyMetadata(null));

    private static readonly DependencyPropertyKey ClearSuggestionTextCommandPropertyKey =
        DependencyProperty.RegisterReadOnly("ClearSuggestionTextCommand", typeof(ICommand),
            typeof(SuggestionTextBox), new PropertyMetadata(null));

    public static readonly DependencyProperty ClearSuggestionTextCommandProperty = ClearSuggestionTextCommandPropertyKey.DependencyProperty;

    public static readonly DependencyProperty SelectSuggestionCommandProperty = SelectSuggestionCommandPropertyKey.DependencyProperty;

    /// <summary>
    /// Outside code can set this, but CheckToShowSuggestions and CompleteSelection overwrite it, so
    /// such a value lasts only until the next item, focus or key event.
    /// </summary>
    public static readonly DependencyProperty ShowSuggestionsProperty =
        DependencyProperty.Register("ShowSuggestions", typeof(bool),
            typeof(SuggestionTextBox), new PropertyMetadata(false));

    /// <summary>
    /// When true, CheckToShowSuggestions skips its blank-text test, so the drop-down can open while
    /// Text is null, empty or whitespace.
    /// </summary>
    public static readonly DependencyProperty ShowSuggestionsWhenEmptyProperty =
        DependencyProperty.Register("ShowSuggestionsWhenEmpty", typeof(bool),
            typeof(SuggestionTextBox), new PropertyMetadata(false));

    /// <summary>
    /// Get/Set the Text property.
    /// Bindable.
    /// </summary>
    public static readonly DependencyProperty TextProperty =
        DependencyProperty.Register("Text", typeof(string),
            typeof(SuggestionTextBox), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

    /// <summary>
    /// Set/Get the SelectedSugggestion. Bindable.
    /// </summary>
    public static readonly DependencyProperty SelectedSuggestionProperty =
        DependencyProperty.Register("SelectedSuggestion", typeof(object),
            typeof(SuggestionTextBox), new FrameworkPropertyMetadata(null,
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedChanged));

    /// <summary>
    /// Set/Get the height of the suggestion drop-down.
    /// </summary>
    public static readonly DependencyProperty ExpandedHeightProperty =
        DependencyProperty.Register("ExpandedHeight", typeof(double), typeof(SuggestionTextBox), new PropertyMetadata(150.0));

    /// <summary>
    /// Set/Get the SuggestionBox font size.
    /// </summary>
    public static readonly DependencyProperty SuggestionBoxFontSizeProperty =
        DependencyProperty.Register("SuggestionBoxFontSize", typeof(double), typeof(SuggestionTextBox), new PropertyMetadata(14.0));

    public static readonly DependencyProperty HintProperty =
        DependencyProperty.Register("Hint", typeof(string), typeof(SuggestionTextBox), new PropertyMetadata(null));

    /// <summary>
    /// The default of true matches the initial null Text; afterwards OnTextChanged sets it to true
    /// whenever Text is null or empty.
    /// </summary>
    private static readonly DependencyPropertyKey IsHintVisiblePropertyKey = DependencyProperty.RegisterReadOnly("IsHintVisible", typeof(bool),
            typeof(SuggestionTextBox), new PropertyMetadata(true));

    public static readonly DependencyProperty IsHintVisibleProperty = IsHintVisiblePropertyKey.DependencyProperty;

    public static readonly DependencyProperty ShowClearButtonProperty =
        DependencyProperty.Register("ShowClearButton", typeof(bool), typeof(SuggestionTextBox), new PropertyMetadata(false));

    public static readonly DependencyProperty ClearButtonToolTipProperty =
        DependencyProperty.Register("ClearButtonToolTip", typeof(string), typeof(SuggestionTextBox), new PropertyMetadata(string.Empty));

    /// <summary>
    /// The left inset becomes LeftDropDownOffset and both insets are subtracted from the available
    /// width in MeasureOverride; OnDropDownPaddingChanged invalidates measure so those values are
    /// recomputed.
    /// </summary>
    public static readonly DependencyProperty DropDownPaddingProperty =
        DependencyProperty.Register(
            "DropDownPadding",
            typeof(Thickness),
            typeof(SuggestionTextBox),
            new FrameworkPropertyMetadata(
                new Thickness(2, 0, 2, 0),
                FrameworkPropertyMetadataOptions.AffectsRender,
                OnDropDownPaddingChanged));

    /// <summary>
    /// Written only in MeasureOverride, and only when the width constraint is finite.
    /// </summary>
    private static readonly DependencyPropertyKey LeftDropDownOffsetPropertyKey =
        DependencyProperty.RegisterReadOnly("LeftDropDownOffset", typeof(double), typeof(SuggestionTextBox), new PropertyMetadata(0.0));
    public static readonly DependencyProperty LeftDropDownOffsetProperty = LeftDropDownOffsetPropertyKey.DependencyProperty;

    /// <summary>
    /// Keeps its default of 150 until a measure pass with a finite width replaces it with the width
    /// minus both padding insets.
    /// </summary>
    private static readonly DependencyPropertyKey DrowDownWidthPropertyKey =
        DependencyProperty.RegisterReadOnly("DrowDownWidth", typeof(double), typeof(SuggestionTextBox), new PropertyMetadata(150.0));
    public static readonly DependencyProperty DrowDownWidthProperty = DrowDownWidthPropertyKey.DependencyProperty;

    /// <summary>
    /// Changing it invalidates both measure and arrange of this control.
    /// </summary>
    public static readonly DependencyProperty MeasureSuggestionHeightProperty =
    DependencyProperty.Register("MeasureSuggestionHeight", typeof(bool), typeof(SuggestionTextBox),
        new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

    /// <summary>
    /// Tracks whether PART_TextBox itself has focus, kept current by TextBoxFocusChange.
    /// </summary>
    public static readonly DependencyPropertyKey HasFocusPropertyKey =
    DependencyProperty.RegisterReadOnly("HasFocus", typeof(bool), typeof(SuggestionTextBox), new PropertyMetadata(false));

    public static readonly DependencyProperty HasFocusProperty = HasFocusPropertyKey.DependencyProperty;

    /// <summary>
    /// When true, Down on the last suggestion clears the selection, so the next Down selects the
    /// first again; when false, the selection stays on the last item.
    /// </summary>
    public static readonly DependencyProperty WrapArrowDownSelectionNavigationProperty =
        DependencyProperty.Register("WrapArrowDownSelectionNavigation", typeof(bool), typeof(SuggestionTextBox), new PropertyMetadata(true));

    private ListBox _listBox;

    private TextBox _textBox;

    /// <summary>
    /// Set by a preview double-click on a list item and consumed by the next left-button release
    /// over a list item, so completion needs both events in that order.
    /// </summary>
    private bool _listBoxItemDoubleClicked;

    public bool MeasureSuggestionHeight
    {
        get { return (bool)GetValue(MeasureSuggestionHeightProperty); }
        set { SetValue(MeasureSuggestionHeightProperty, value); }
    }

    public bool WrapArrowDownSelectionNavigation
    {
        get { return (bool)GetValue(WrapArrowDownSelectionNavigationProperty); }
        set { SetValue(WrapArrowDownSelectionNavigationProperty, value); }
    }

    public bool HasFocus
    {
        get { return (bool)GetValue(HasFocusProperty); }
        set { SetValue(HasFocusPropertyKey, value); }
    }

    static SuggestionTextBox()
    {
        // Let the DefaultStyleKey
        // property be overridden.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(SuggestionTextBox),
            new FrameworkPropertyMetadata(typeof(SuggestionTextBox)));

        // Arrow keys do not move focus between the control's children; OnPreviewKeyDown handles Up
        // and Down itself.
        KeyboardNavigation.DirectionalNavigationProperty.OverrideMetadata(
            typeof(SuggestionTextBox), new FrameworkPropertyMetadata(KeyboardNavigationMode.None));

        // Tab enters the control once and then leaves it, instead of stepping through its inner
        // elements.
        KeyboardNavigation.TabNavigationProperty.OverrideMetadata(
            typeof(SuggestionTextBox), new FrameworkPropertyMetadata(KeyboardNavigationMode.Once));
    }

    public SuggestionTextBox()
    {
        this.SelectSuggestionCommand = new DelegateCommand<object>(this.SelectSuggestion, null, false);
        // CanClearSuggestionText supplies the command's enabled state, which is true only while
        // Text is non-empty.
        this.ClearSuggestionTextCommand = new DelegateCommand(this.ClearSuggestionText, this.CanClearSuggestionText, true);
    }

    private double LeftDropDownOffset
    {
        get { return (double)this.GetValue(LeftDropDownOffsetProperty); }
        set { this.SetValue(LeftDropDownOffsetPropertyKey, value); }
    }

    private double DrowDownWidth
    {
        get { return (double)this.GetValue(DrowDownWidthProperty); }
        set { this.SetValue(DrowDownWidthPropertyKey, value); }
    }

    public Thickness DropDownPadding
    {
        get { return (Thickness)this.GetValue(DropDownPaddingProperty); }
        set { this.SetValue(DropDownPaddingProperty, value); }
    }

    public bool ShowClearButton
    {
        get { return (bool)this.GetValue(ShowClearButtonProperty); }
        set { this.SetValue(ShowClearButtonProperty, value); }
    }

    public string ClearButtonToolTip
    {
        get { return (string)this.GetValue(ClearButtonToolTipProperty); }
        set { this.SetValue(ClearButtonToolTipProperty, value); }
    }

    public ICommand ClearSuggestionTextCommand
    {
        get { return (ICommand)this.GetValue(ClearSuggestionTextCommandProperty); }
        private set { this.SetValue(ClearSuggestionTextCommandPropertyKey, value); }
    }

    public ICommand SelectSuggestionCommand
    {
        get { return (ICommand)this.GetValue(SelectSuggestionCommandProperty); }
        private set { this.SetValue(SelectSuggestionCommandPropertyKey, value); }
    }

    public bool IsHintVisible
    {
        get { return (bool)this.GetValue(IsHintVisibleProperty); }
        private set { this.SetValue(IsHintVisiblePropertyKey, value); }
    }

    public string Hint
    {
        get { return (string)this.GetValue(HintProperty); }
        set { this.SetValue(HintProperty, value); }
    }

    [Category("Appearance")]
    public double SuggestionBoxFontSize
    {
        get { return (double)this.GetValue(SuggestionBoxFontSizeProperty); }
        set { this.SetValue(SuggestionBoxFontSizeProperty, value); }
    }

    [Category("Appearance")]
    public double ExpandedHeight
    {
        get { return (double)this.GetValue(ExpandedHeightProperty); }
        set { this.SetValue(ExpandedHeightProperty, value); }
    }

    public bool ShowSuggestions
    {
        get { return (bool)this.GetValue(ShowSuggestionsProperty); }
        set { this.SetValue(ShowSuggestionsProperty, value); }
    }

    public bool ShowSuggestionsWhenEmpty
    {
        get { return (bool)this.GetValue(ShowSuggestionsWhenEmptyProperty); }
        set { this.SetValue(ShowSuggestionsWhenEmptyProperty, value); }
    }

    public string Text
    {
        get { return (string)this.GetValue(TextProperty); }
        set { this.SetValue(TextProperty, value); }
    }

    public object SelectedSuggestion
    {
        get { return this.GetValue(SelectedSuggestionProperty); }
        set { this.SetValue(SelectedSuggestionProperty, value); }
    }

    /// <summary>
    /// Padding changes only matter through MeasureOverride, so a new measure pass is requested.
    /// </summary>
    private static void OnDropDownPaddingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((SuggestionTextBox)d).InvalidateMeasure();
    }

    private bool CanClearSuggestionText() => !string.IsNullOrEmpty(this.Text);

    /// <summary>
    /// Setting an empty string runs OnTextChanged, which shows the hint and raises TextCleared if
    /// Text was non-empty.
    /// </summary>
    private void ClearSuggestionText() => this.Text = string.Empty;

    /// <summary>
    /// A command parameter not found in Items, such as null or a stale item, is ignored. The
    /// selection is set before CompleteSelection, so SelectionSelected handlers already see the new
    /// SelectedSuggestion.
    /// </summary>
    private void SelectSuggestion(object obj)
    {
        if (this.Items.IndexOf(obj) < 0)
        {
            return;
        }

        this.SelectedSuggestion = obj;
        this.CompleteSelection();
    }

    /// <summary>
    /// Handles the Text property changed event.
    /// </summary>
    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        SuggestionTextBox autoSuggestionBox = (SuggestionTextBox)d;
        string text = e.NewValue as string;
        string oldText = e.OldValue as string;
        // The hint shows exactly when there is no text; whitespace-only text hides it.
        autoSuggestionBox.IsHintVisible = string.IsNullOrEmpty(text);

        // Comparing old and new values ensures TextCleared fires once, on the transition to empty,
        // and not on repeated empty assignments.
        if (string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(oldText))
        {
            autoSuggestionBox.RaiseTextCleared();
        }
    }

    private void RaiseTextCleared()
    {
        this.RaiseEvent(new RoutedEventArgs(TextClearedEvent));
    }

    /// <summary>
    /// Looks up the template parts when a
    /// new template is applied.
    /// </summary>
    public override void OnApplyTemplate()
    {
        base.OnApplyTemplate();

        // A TextBox that raises GotFocus and LostFocus is wired to a single handler that reads
        // IsFocused, so both events give the same result.
        this._textBox = this.GetTemplateChild("PART_TextBox") as TextBox;
        if (this._textBox != null)
        {
            this._textBox.GotFocus += this.TextBoxFocusChange;
            this._textBox.LostFocus += this.TextBoxFocusChange;
        }

        this._listBox = this.GetTemplateChild("PART_ListBox") as ListBox;
    }

    /// <summary>
    /// Reads the current IsFocused instead of relying on the event kind; with no text box it
    /// reports false.
    /// </summary>
    private void TextBoxFocusChange(object sender, RoutedEventArgs e) => this.SetValue(HasFocusPropertyKey, this._textBox?.IsFocused ?? false);

    [Category("Behavior")]
    public event RoutedEventHandler SuggestionChanged
    {
        add => this.AddHandler(SuggestionChangedEvent, value);

        remove => this.RemoveHandler(SuggestionChangedEvent, value);
    }

    [Category("Behavior")]
    public event RoutedEventHandler SelectionSelected
    {
        add => this.AddHandler(SelectionSelectedEvent, value);

        remove => this.RemoveHandler(SelectionSelectedEvent, value);
    }

    [Category("Behavior")]
    public event RoutedEventHandler TextCleared
    {
        add => this.AddHandler(TextClearedEvent, value);
        remove => this.RemoveHandler(TextClearedEvent, value);
    }

    /// <summary>
    /// Handles the D.P SelectedSuggestionChanged
    /// </summary>
    private static void OnSelectedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        SuggestionTextBox suggestionTextBox = (SuggestionTextBox)d;

        // Scrolling happens before the event is raised, so handlers see the new item already
        // brought into view.
        suggestionTextBox.TryScrollingIntoView(e.NewValue);

        suggestionTextBox.RaiseEvent(new RoutedEventArgs(SuggestionChangedEvent, suggestionTextBox));
    }

    /// <summary>
    /// This scrolls the listview in the auto suggest
    /// dropdown so the item is in view.
    /// </summary>
    private void TryScrollingIntoView(object newValue)
    {
        // Null is skipped, so clearing the selection leaves the list's scroll position as it is.
        if (this._listBox != null && newValue != null)
        {
            this._listBox.ScrollIntoView(newValue);
        }
    }

    /// <summary>
    /// Handles keyboard navigation when the editor is active.
    /// Enter completes the selection; Up/Down move through the suggestions
    /// while keeping keyboard focus in the text box.
    /// </summary>
    protected override void OnPreviewKeyDown(KeyEventArgs key_args)
    {
        // The tunneling preview runs before the inner TextBox sees the key, so Enter and the
        // arrows can be taken from it.
        base.OnPreviewKeyDown(key_args);

        // Enter is checked before the item count, so it completes the selection and closes the
        // drop-down even when the list is empty.
        if (key_args.Key is Key.Enter)
        {
            this.CompleteSelection();
            key_args.Handled = true;

            return;
        }

        if (this.Items.Count < 1)
        {
            return;
        }

        // Runs before navigation so that an arrow key can open the drop-down if the text, items
        // and focus allow it.
        this.CheckToShowSuggestions();

        switch (key_args.Key)
        {
            case Key.Up:
                this.MoveFocusBackward();
                // Navigation changes only SelectedSuggestion, and focus is pushed back to the text
                // box so typing continues; other keys are left unhandled.
                Keyboard.Focus(this._textBox);
                key_args.Handled = true;
                break;

            case Key.Down:
                this.MoveFocusForward();
                Keyboard.Focus(this._textBox);
                key_args.Handled = true;
                break;
        }
    }

    /// <summary>
    /// We are handling PreviewMouseDoubleClick since a ListBoxItem can 'swallow' the normal MouseDoubleClick event
    /// </summary>
    protected override void OnPreviewMouseDoubleClick(MouseButtonEventArgs e)
    {
        // Only marks the double-click; completion waits for the button release in
        // OnPreviewMouseLeftButtonUp.
        base.OnPreviewMouseDoubleClick(e);

        if (!this.IsClickOnListBoxItem(e))
        {
            return;
        }

        e.Handled = true;
        this._listBoxItemDoubleClicked = true;
    }

    /// <summary>
    /// We are handling PreviewMouseLeftButtonUp since a ListBoxItem can 'swallow' the normal MouseLeftButtonUp event.
    /// </summary>
    protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
    {
        base.OnPreviewMouseLeftButtonUp(e);

        if (!this.IsClickOnListBoxItem(e))
        {
            return;
        }

        // Releases over a list item are marked handled even after a single click, but only a
        // release following a double-click completes the selection.
        e.Handled = true;

        if (this._listBoxItemDoubleClicked)
        {
            this.CompleteSelection();
        }

        // Reset on every release over a list item, so a later single click does not complete a
        // selection.
        this._listBoxItemDoubleClicked = false;
    }

    private bool IsClickOnListBoxItem(MouseButtonEventArgs e)
    {
        // Walks up the visual tree from the element actually hit until it reaches _listBox or the
        // root. Only the exact ListBoxItem type matches, so derived item containers are not
        // counted. With no list box the walk runs up to the root.
        DependencyObject depObj = e.OriginalSource as DependencyObject;

        while (depObj != null && depObj != this._listBox)
        {
            if (depObj.GetType() == typeof(ListBoxItem))
            {
                return true;
            }

            depObj = VisualTreeHelper.GetParent(depObj);
        }

        return false;
    }

    /// <summary>
    /// User has completed the selection process.
    /// </summary>
    private void CompleteSelection()
    {
        // The event is raised before the drop-down closes, so handlers still see ShowSuggestions
        // as true.
        this.RaiseEvent(new RoutedEventArgs(SelectionSelectedEvent));
        this.ShowSuggestions = false;
    }

    protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
    {
        base.OnItemsChanged(e);
        // Adding or removing suggestions can open or close the drop-down, for example closing it
        // when the list becomes empty.
        this.CheckToShowSuggestions();
    }

    protected override void OnGotFocus(RoutedEventArgs e)
    {
        base.OnGotFocus(e);
        // Focus landing on the control itself is forwarded to the inner text box.
        Keyboard.Focus(this._textBox);
        this.CheckToShowSuggestions();
    }

    protected override void OnLostFocus(RoutedEventArgs e)
    {
        base.OnLostFocus(e);
        this.CheckToShowSuggestions();
    }

    protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnLostKeyboardFocus(e);
        this.CheckToShowSuggestions();
    }

    protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
    {
        base.OnGotKeyboardFocus(e);
        this.CheckToShowSuggestions();
    }

    private void CheckToShowSuggestions()
    {
        // Three checks decide the result in order: blank text without ShowSuggestionsWhenEmpty, an
        // empty list, or no focus on or within the control each close the drop-down. Example: Text
        // "ab", three items and focus inside gives true, while Text "" with the same items gives
        // false unless ShowSuggestionsWhenEmpty is set.
        if (string.IsNullOrWhiteSpace(this.Text) && !this.ShowSuggestionsWhenEmpty)
        {
            this.ShowSuggestions = false;
            return;
        }

        if (this.Items.Count <= 0)
        {
            this.ShowSuggestions = false;
            return;
        }

        if (!this.IsFocused && !this.IsKeyboardFocusWithin)
        {
            this.ShowSuggestions = false;
            return;
        }
        this.ShowSuggestions = true;
    }

    /// <summary>
    /// Allow user to use up arrow key to select a suggestion.
    /// </summary>
    private void MoveFocusBackward()
    {
        // Up does nothing with no selection, so it never starts a selection from the end.
        if (this.SelectedSuggestion == null)
        {
            return;
        }

        int currentIndex = this.Items.IndexOf(this.SelectedSuggestion);

        // Index 0 has no predecessor, so Up from the first item clears the selection. An item not
        // in Items gives index -1 and also clears it.
        this.SelectedSuggestion = currentIndex > 0 ? this.Items[currentIndex - 1] : null;
    }

    /// <summary>
    /// Allow user to use down arrow key to select a suggestion.
    /// </summary>
    private void MoveFocusForward()
    {
        // Example with three items: null goes to item 0, then 1, then 2. Down on item 2 gives null
        // when wrapping is on, or keeps item 2 when it is off. A selection not in Items gives
        // index -1, so it moves to item 0.
        if (this.SelectedSuggestion != null)
        {
            int currentIndex = this.Items.IndexOf(this.SelectedSuggestion);
            if (currentIndex < this.Items.Count - 1)
            {
                this.SelectedSuggestion = this.Items[currentIndex + 1];
                return;
            }

            if (this.WrapArrowDownSelectionNavigation)
            {
                this.SelectedSuggestion = null;
                return;
            }
        }
        else if (this.Items.Count > 0)
        {
            this.SelectedSuggestion = this.Items[0];
        }
    }

    protected override Size MeasureOverride(Size constraint)
    {
        var desired = base.MeasureOverride(constraint);

        // With unlimited width, for instance inside a horizontal StackPanel, the previous offset
        // and width are kept.
        if (double.IsInfinity(constraint.Width))
        {
            // width not constrained, don't compute width
            return desired;
        }

        this.LeftDropDownOffset = this.DropDownPadding.Left;
        // Example: a constraint width of 200 with the default padding (2, 0, 2, 0) gives an offset
        // of 2 and a drop-down width of 196. The desired size from base is returned unchanged.
        this.DrowDownWidth = constraint.Width - this.LeftDropDownOffset - this.DropDownPadding.Right;

        return desired;
    }

    protected override Geometry GetLayoutClip(Size layoutSlotSize)
    {
        // Returning null lets content such as the drop-down draw outside the layout slot; the base
        // implementation can clip to the slot even when ClipToBounds is false.
        if (!this.ClipToBounds)
        {
            return null;
        }
        return base.GetLayoutClip(layoutSlotSize);
    }
}
