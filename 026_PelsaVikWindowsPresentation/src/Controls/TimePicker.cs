/*
 * Lets the user edit the time of day of SelectedTime through hour, minute, second and AM/PM
 * Spinner template parts, in 24-hour or 12-hour form. SelectedTime changes reach the spinners
 * through UpdateUIToSelectedTime. Spinner changes come back through UpdateSelectedTime, which
 * keeps the date part and replaces the time, and the _updatingUi flag stops one direction from
 * feeding the other. Template parts are read in OnApplyTemplate, but the AM/PM list, the hour
 * format and the spinner subscriptions are set up only in OnLoaded and are dropped on unload. When
 * the hour spinner wraps, LoopedPastMidnight reports crossings of midnight.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// Re-usable TimePicker using a bigger number of WPF controls.
    /// </summary>
    [Obsolete("This control is not yet tested and is not ready for use.")]
    public class TimePicker : TimePickerBase
    {
        /// <summary>
        /// Set while the control itself writes spinner values or SelectedTime, so the resulting
        /// spinner change events return from UpdateSelectedTime without writing back.
        /// </summary>
        private bool _updatingUi;
        private Spinner? _hoursSpinner;
        private Spinner? _minutesSpinner;
        private Spinner? _secondsSpinner;
        private Spinner? _amPmSpinner;

        /// <summary>
        /// Read once, from the culture that is current when the type is first used. "H" is the
        /// 24-hour specifier in .NET time patterns, so "HH:mm" gives true and "h:mm tt" gives
        /// false.
        /// </summary>
        public static bool IsLocalCulture24HourTime { get; } = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.Contains("H");
        /// <summary>
        /// A pattern that begins with the "tt" designator puts AM/PM on the left; any other pattern
        /// puts it on the right.
        /// </summary>
        public static LabelPosition LocalCultureAmPmPosition { get; } = CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern.StartsWith("tt") ? LabelPosition.Left : LabelPosition.Right;


        /// <summary>
        /// Using a DependencyProperty as the backing store for Is24HourFormat.  This enables animation, styling, binding, etc.
        /// </summary>
        public static readonly DependencyProperty Is24HourFormatProperty = DependencyProperty.Register(
            "Is24HourFormat",
            typeof(bool),
            typeof(TimePicker),
            new FrameworkPropertyMetadata(IsLocalCulture24HourTime, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnHourFormatChanged));

        private static void OnHourFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is TimePicker { } picker)
            {
                picker.UpdateHourFormat();
            }
        }

        /// <summary>
        /// Using a DependencyProperty as the backing store for SelectedTime.  This enables animation, styling, binding, etc.
        /// </summary>
        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register(
            "SelectedTime",
            typeof(DateTime),
            typeof(TimePicker),
            new FrameworkPropertyMetadata(
                new DateTime(),
                FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                OnSelectedTimeChanged));

        private static void OnSelectedTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var timePicker = d as TimePicker;

            // The spinners are updated before SelectedValueChanged is raised, so its handlers find
            // them already showing the new time.
            timePicker?.UpdateUIToSelectedTime();

            timePicker?.SelectedValueChanged?.Invoke(timePicker, e);
        }

        public override event DependencyPropertyChangedEventHandler SelectedValueChanged;

        public event EventHandler<LoopedPastEndEventArgs>? LoopedPastMidnight;


        /// <summary>
        /// Using a DependencyProperty as the backing store for AmPmPosition.  This enables animation, styling, binding, etc.
        /// </summary>
        public static readonly DependencyProperty AmPmPositionProperty = DependencyProperty.Register(
            "AmPmPosition", typeof(LabelPosition), typeof(TimePicker), new PropertyMetadata(LocalCultureAmPmPosition));

        public LabelPosition AmPmPosition
        {
            get { return (LabelPosition)GetValue(AmPmPositionProperty); }
            set { SetValue(AmPmPositionProperty, value); }
        }

        public bool Is24HourFormat
        {
            get { return (bool)GetValue(Is24HourFormatProperty); }
            set { SetValue(Is24HourFormatProperty, value); }
        }

        public DateTime SelectedTime
        {
            get { return (DateTime)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        static TimePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimePicker),
                new FrameworkPropertyMetadata(typeof(TimePicker)));
        }


        #region SelectedTime Methods

        private void UpdateUIToSelectedTime()
        {
            if (!TemplateApplied())
            {
                return;
            }

            _updatingUi = true;

            // If shown in 12 hour format, update the AM/PM spinner to match
            if (_amPmSpinner != null)
            {
                // Compares the 24-hour value, so hours 12 to 23 select the PM designator and hours
                // 0 to 11 select AM.
                _amPmSpinner.SelectedItem = SelectedTime.Hour >= 12 ? PmDesignator() : AmDesignator();
            }

            // Update the seconds and minutes
            if (_secondsSpinner != null)
            {
                _secondsSpinner.SelectedItem = SelectedTime.Second;
            }

            if (_minutesSpinner != null)
            {
                _minutesSpinner.SelectedItem = SelectedTime.Minute;
            }

            // Update the Hour- convert the hour to 12 hour format if displaying in that format
            if (_hoursSpinner != null)
            {
                // In 12-hour mode the hour is shown on the 12, 1 to 11 list. Example: 15 shows 3,
                // and the designator set above shows PM; noon and midnight show 12.
                _hoursSpinner.SelectedItem = Is24HourFormat ? SelectedTime.Hour : (SelectedTime.Hour + 11) % 12 + 1;
            }

            _updatingUi = false;
        }

        /// <summary>
        /// Reads the spinners and turns a 12-hour reading back into the 0 to 23 range. Example: 12
        /// AM gives 12 % 12 = 0, 12 PM gives 0 + 12 = 12, and 3 PM gives 3 + 12 = 15.
        /// </summary>
        private void UpdateSelectedTime()
        {
            if (_updatingUi)
            {
                return;
            }

            var hours = HoursSpinnerSelectedItem();
            var minutes = MinutesSpinnerSelectedItem();
            var seconds = SecondsSpinnerSelectedItem();

            // If we are displaying in 12 hour format, adjust actual value
            if (!Is24HourFormat)
            {
                var isPm = _amPmSpinner.SelectedItem == PmDesignator();
                hours %= 12;

                hours = isPm ? hours + 12 : hours;
            }

            // Year, month and day come from the current SelectedTime, so spinner edits never
            // change the date.
            var newSelectedTime = new DateTime(SelectedTime.Year, SelectedTime.Month, SelectedTime.Day,
                hours, minutes, seconds);

            // An unchanged time is not written, so a spinner change that leaves the value equal
            // raises no SelectedValueChanged.
            if (newSelectedTime == SelectedTime)
            {
                return;
            }

            _updatingUi = true;

            SetValue(SelectedTimeProperty, newSelectedTime);

            _updatingUi = false;
        }

        #endregion


        private void UpdateHourFormat()
        {
            if (!TemplateApplied())
            {
                return;
            }

            var hour = SelectedTime.Hour;

            // The hour list is 0 to 23 in 24-hour form, and 12 followed by 1 to 11 in 12-hour
            // form. This matches the mapping used in UpdateUIToSelectedTime.
            _hoursSpinner.SpinnerItems = Is24HourFormat
                ? new[] { 0 }.Concat(Enumerable.Range(1, 23))
                : new[] { 12 }.Concat(Enumerable.Range(1, 11));

            _amPmSpinner.Visibility = Is24HourFormat ? Visibility.Collapsed : Visibility.Visible;

            // The spinner writes below run with the flag set, so they do not write SelectedTime.
            // UpdateUIToSelectedTime at the end then sets every spinner again from SelectedTime.
            _updatingUi = true;

            if (Is24HourFormat)
            {
                // Convert from 12 hour to 24 hour
                var newHour = _amPmSpinner.SelectedItem == PmDesignator() ? hour + 12 : hour;
                newHour = newHour >= 24 ? newHour - 24 : newHour;
                _hoursSpinner.SelectedItem = newHour;
            }
            else
            {
                // Convert from 24 hour to 12 hour
                var isPm = hour >= 12;
                _amPmSpinner.SelectedItem = isPm ? PmDesignator() : AmDesignator();
                _hoursSpinner.SelectedItem = isPm ? hour - 12 : hour;
            }

            _updatingUi = false;

            UpdateUIToSelectedTime();
        }

        /// <summary>
        /// Wire up remaining template parts
        /// </summary>
        public override void OnApplyTemplate()
        {
            // These are hard casts, so a part of another type throws InvalidCastException, while a
            // missing part leaves the field null.
            _hoursSpinner = (Spinner)GetTemplateChild("PART_HoursSpinner");
            _minutesSpinner = (Spinner)GetTemplateChild("PART_MinutesSpinner");
            _secondsSpinner = (Spinner)GetTemplateChild("PART_SecondsSpinner");

            _amPmSpinner = (Spinner)GetTemplateChild("PART_AmPmSpinner");

            // Spinner setup waits for Loaded. The Unloaded handler drops the spinner
            // subscriptions, and the next Loaded adds them again.
            Loaded += OnLoaded;
            Unloaded += (sender, args) => UnsubscribeToSpinners();

            base.OnApplyTemplate();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // SelectedValue, from the base class, receives only the time-of-day part of
            // SelectedTime.
            SelectedValue = SelectedTime.TimeOfDay;

            // Setup "AM/PM" component
            SetUpAmPmSpinner();

            // Runs after SetUpAmPmSpinner, so the AM/PM visibility set there from the culture is
            // replaced by one based on Is24HourFormat.
            UpdateHourFormat();

            SubscribeToSpinners();
        }

        private void SetUpAmPmSpinner()
        {
            _amPmSpinner.SpinnerItems = new[] { AmDesignator(), PmDesignator() };
            _amPmSpinner.Visibility = IsLocalCulture24HourTime ? Visibility.Collapsed : Visibility.Visible;

            // An Auto position is replaced by the culture's position, and the resolved value is
            // written back into the property.
            AmPmPosition = AmPmPosition == LabelPosition.Auto ? LocalCultureAmPmPosition : AmPmPosition;
            if (AmPmPosition == LabelPosition.Left)
            {
                // Remove Right-Column dependency
                _amPmSpinner.ClearValue(Grid.ColumnProperty);

                // Putting the spinner in the first Grid column moves it to the left. For a right
                // position, the template's own column is kept.
                _amPmSpinner.SetValue(Grid.ColumnProperty, 0);
            }
        }

        private static string PmDesignator() => CultureInfo.CurrentCulture.DateTimeFormat.PMDesignator;

        private static string AmDesignator() => CultureInfo.CurrentCulture.DateTimeFormat.AMDesignator;

        #region Spinner value changes

        internal override void OnSelectedValueChanged()
        {
            // unsupported
        }

        internal override void OnSpinnerSelectedItemChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateSelectedTime();
        }

        private void SubscribeToSpinners()
        {
            // Removing the handlers first keeps each one attached once, even though Loaded can
            // fire more than once.
            UnsubscribeToSpinners();

            if (_minutesSpinner != null)
                _minutesSpinner.SelectedItemChanged += OnSpinnerSelectedItemChanged;
            if (_secondsSpinner != null)
                _secondsSpinner.SelectedItemChanged += OnSpinnerSelectedItemChanged;
            if (_amPmSpinner != null)
                _amPmSpinner.SelectedItemChanged += OnSpinnerSelectedItemChanged;
            if (_hoursSpinner != null)
            {
                _hoursSpinner.SelectedItemChanged += OnSpinnerSelectedItemChanged;
                _hoursSpinner.LoopedPastEnd += OnHoursLoopedPastMax;
            }
        }

        /// <summary>
        /// In 12-hour form, each wrap of the hour spinner flips AM and PM. Midnight is reported
        /// only when the flip lands on AM with a positive LoopsPastEnd, or on PM with a negative
        /// one. Example: a positive wrap that turns PM into AM raises LoopedPastMidnight, while one
        /// that turns AM into PM does not. In 24-hour form, every wrap is reported.
        /// </summary>
        private void OnHoursLoopedPastMax(object sender, LoopedPastEndEventArgs e)
        {
            if (!Is24HourFormat)
            {
                _amPmSpinner.SelectedItem = _amPmSpinner.SelectedItem == AmDesignator()
                    ? PmDesignator()
                    : AmDesignator();

                if ((_amPmSpinner.SelectedItem == AmDesignator() && e.LoopsPastEnd > 0) ||
                    (_amPmSpinner.SelectedItem == PmDesignator() && e.LoopsPastEnd < 0))
                {
                    LoopedPastMidnight?.Invoke(this, e);
                }
            }
            else
            {
                LoopedPastMidnight?.Invoke(this, e);
            }
        }

        private void UnsubscribeToSpinners()
        {
            if (_hoursSpinner != null)
            {
                _hoursSpinner.SelectedItemChanged -= OnSpinnerSelectedItemChanged;
                _hoursSpinner.LoopedPastEnd -= OnHoursLoopedPastMax;
            }

            if (_minutesSpinner != null)
                _minutesSpinner.SelectedItemChanged -= OnSpinnerSelectedItemChanged;
            if (_secondsSpinner != null)
                _secondsSpinner.SelectedItemChanged -= OnSpinnerSelectedItemChanged;
            if (_amPmSpinner != null)
                _amPmSpinner.SelectedItemChanged -= OnSpinnerSelectedItemChanged;
        }

        #endregion
    }
}
