/*
 * A templated control that shows a DateTime as formatted text and edits it in a popup, using named
 * template parts. OnApplyTemplate fetches the parts and hooks Loaded and Unloaded; Loaded
 * refreshes the text and attaches handlers to the time picker, the layout root and the OK and
 * Cancel buttons, and Unloaded detaches them. A click on the layout root saves the current value
 * and opens the popup; OK or the mouse leaving the popup content closes it and keeps the value,
 * while Cancel restores the saved value first. The layout root's MouseUp handler is detached while
 * the popup is open and reattached on close.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace PelsaVik.WindowsPresentation.Controls
{
    public class DateTimeEditor : Control
    {
        private TextBlock _displayText;
        private Popup _popUp;
        private Grid _layoutRoot;
        private Border _popupContent;

        public static readonly DependencyProperty ShowTimeProperty =
            DependencyProperty.Register("ShowTime", typeof(bool), typeof(DateTimeEditor),
                new FrameworkPropertyMetadata(true, OnShowTimeChanged));

        public static readonly DependencyProperty ShowDatePropertyProperty =
            DependencyProperty.Register("ShowDateProperty", typeof(bool), typeof(DateTimeEditor),
                new FrameworkPropertyMetadata(true, OnShowDateChagned));

        public static readonly DependencyProperty SelectedDateTimeProperty =
            DependencyProperty.Register("SelectedDateTime", typeof(DateTime), typeof(DateTimeEditor),
                new FrameworkPropertyMetadata(default(DateTime),
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedDateTimeChanged));

        /// <summary>
        /// The default format is built once, when the type is initialised, from the current culture
        /// at that moment. For en-US this gives "M/d/yyyy h:mm tt". Later culture changes do not
        /// alter it.
        /// </summary>
        public static readonly DependencyProperty StringFormatProperty =
            DependencyProperty.Register("StringFormat", typeof(String), typeof(DateTimeEditor),
                new FrameworkPropertyMetadata(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern,
                    OnStringFormatChanged));

        private DatePicker _datePicker;
        private TimePicker _timePicker;
        /// <summary>
        /// Snapshot taken by OpenPopup and written back by CancelEdit.
        /// </summary>
        private DateTime _previousSelectedDateTime;
        private Button _cancelButton;
        private Button _okButton;

        [System.Obsolete("This control is not yet tested and is not ready for use.")]
        static DateTimeEditor()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DateTimeEditor), new FrameworkPropertyMetadata(typeof(DateTimeEditor)));
        }

        private static void OnShowTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as DateTimeEditor;
            if (item == null)
            {
                return;
            }
        }

        private static void OnShowDateChagned(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as DateTimeEditor;
            if (item == null)
            {
                return;
            }
        }

        private static void OnSelectedDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as DateTimeEditor;
            if (item == null)
            {
                return;
            }
        }

        private static void OnStringFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var item = d as DateTimeEditor;
            if (item == null)
            {
                return;
            }
        }

        public bool ShowTime
        {
            get => (bool)GetValue(ShowTimeProperty);
            set => SetValue(ShowTimeProperty, value);
        }

        public bool ShowDateProperty
        {
            get => (bool)GetValue(ShowDatePropertyProperty);
            set => SetValue(ShowDatePropertyProperty, value);
        }

        public System.DateTime SelectedDateTime
        {
            get => (System.DateTime)GetValue(SelectedDateTimeProperty);
            set => SetValue(SelectedDateTimeProperty, value);
        }

        public string StringFormat
        {
            get => (string)GetValue(StringFormatProperty);
            set => SetValue(StringFormatProperty, value);
        }

        public override void OnApplyTemplate()
        {
            // Each explicit cast throws InvalidCastException if the part exists with another type.
            // A missing part yields null, and later handler wiring dereferences these fields
            // without checks.
            _displayText = (TextBlock)GetTemplateChild("PART_DisplayText");
            _popUp = (Popup)GetTemplateChild("PART_Popup");
            _layoutRoot = (Grid)GetTemplateChild("PART_LayoutRoot");
            _popupContent = (Border)GetTemplateChild("PART_PopupContentBorder");
            _datePicker = (DatePicker)GetTemplateChild("PART_DatePicker");
            _timePicker = (TimePicker)GetTemplateChild("PART_TimePicker");
            _cancelButton = (Button)GetTemplateChild("PART_CancelButton");
            _okButton = (Button)GetTemplateChild("PART_OkButton");

            // Each handler is removed before it is added, so re-templating adds none twice.
            Loaded -= OnLoaded;
            Loaded += OnLoaded;
            Unloaded -= OnUnloaded;
            Unloaded += OnUnloaded;
            base.OnApplyTemplate();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e) => UnsubscribeToEvents();

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Refreshes the text before the handlers are attached, so a value set before loading
            // is shown at once.
            this.UpdateDisplayText();
            this.SubscribeToEvents();
        }

        public string DisplayText
        {
            get
            {
                // Formats on every read. With the en-US default format, default(DateTime) reads
                // "1/1/0001 12:00 AM".
                return SelectedDateTime.ToString(StringFormat);
            }
        }

        private void UpdateDisplayText()
        {
            // Pushes the current source value into whatever binding sits on the display
            // TextBlock's Text, since nothing here raises change notification. It does nothing if
            // the part is missing or Text is unbound.
            BindingExpression be = _displayText?.GetBindingExpression(TextBlock.TextProperty);
            if (be == null) return;
            be.UpdateTarget();
        }

        private void SubscribeToEvents()
        {
            // Every handler added here must be removed in UnsubscribeToEvents, or repeated Loaded
            // events would stack duplicates.
            _timePicker.SelectedValueChanged += SelectedDateTimeChanged;
            _timePicker.LoopedPastMidnight += TimePicker_LoopedPastMidnight;
            _layoutRoot.MouseUp += LayoutRoot_MouseUp;
            _cancelButton.Click += CancelButtonClick;
            _okButton.Click += OkButtonClick;
        }

        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            this.ClosePopup();
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            this.CancelEdit();
        }

        private void TimePicker_LoopedPastMidnight(object sender, LoopedPastEndEventArgs e)
        {
            // AddDays moves the whole DateTime and keeps the time of day, so a LoopsPastEnd of 1
            // turns 23:30 on the 5th into 23:30 on the 6th. It throws ArgumentOutOfRangeException
            // past DateTime.MaxValue.
            SelectedDateTime = SelectedDateTime.AddDays(e.LoopsPastEnd);
        }

        private void SelectedDateTimeChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only refreshes the shown text; SelectedDateTime itself is not written here.
            UpdateDisplayText();
        }

        private void UnsubscribeToEvents()
        {
            _timePicker.SelectedValueChanged -= SelectedDateTimeChanged;
            _timePicker.LoopedPastMidnight -= TimePicker_LoopedPastMidnight;
            _layoutRoot.MouseUp -= LayoutRoot_MouseUp;
            _cancelButton.Click -= CancelButtonClick;
            _okButton.Click -= OkButtonClick;
        }

        private void OpenPopup()
        {
            // The snapshot must be taken before editing begins, so CancelEdit can return to the
            // value shown at opening.
            this._previousSelectedDateTime = SelectedDateTime;
            this._popUp.IsOpen = true;
            // Detached so another click on the layout root cannot run OpenPopup again and
            // overwrite the snapshot mid-edit.
            _layoutRoot.MouseUp -= LayoutRoot_MouseUp;
            _popupContent.MouseLeave += PopupContent_MouseLeave;
        }

        private void CancelEdit()
        {
            // Writing the snapshot back also flows to two-way bindings before the popup closes.
            SelectedDateTime = _previousSelectedDateTime;
            ClosePopup();
        }

        private void ClosePopup()
        {
            // The text is refreshed first so the closed control shows the final value.
            this.UpdateDisplayText();
            this._popUp.IsOpen = false;
            // Reattached so the next click can open the popup again; this balances the removal in
            // OpenPopup.
            _layoutRoot.MouseUp += LayoutRoot_MouseUp;
            _popupContent.MouseLeave -= PopupContent_MouseLeave;
        }

        private void LayoutRoot_MouseUp(object sender, MouseButtonEventArgs e)
        {
            OpenPopup();
        }

        private void PopupContent_MouseLeave(object sender, MouseEventArgs e)
        {
            ClosePopup();
        }
    }
}
