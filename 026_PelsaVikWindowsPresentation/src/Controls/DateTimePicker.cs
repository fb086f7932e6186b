/*
 * A templated control that passes a culture's date and time format to its date picker and time
 * picker parts. The format defaults to the current culture's format, captured once when the type
 * loads. Both changing the format and applying the template call ApplyCulturalLayout. That method
 * hands the format to the date picker and chooses 24-hour mode from the short time pattern.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.WindowsPresentation.Controls
{
    public class DateTimePicker : Control
    {
        private DatePicker _datePicker;
        private TimePicker _timePicker;

        /// <summary>
        /// Read once at type initialisation, so it reflects the culture current at that point only.
        /// </summary>
        private static readonly DateTimeFormatInfo CurrentCultureDateTimeFormat = CultureInfo.CurrentCulture.DateTimeFormat;

        public static readonly DependencyProperty CultureDateTimeFormatProperty =
            DependencyProperty.Register("CultureDateTimeFormat", typeof(DateTimeFormatInfo), typeof(DateTimePicker),
                new FrameworkPropertyMetadata(CurrentCultureDateTimeFormat, CultureDateTimeFormatChanged));

        private static void CultureDateTimeFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is DateTimePicker dtp)
                dtp.ApplyCulturalLayout();
        }

        public DateTimeFormatInfo CultureDateTimeFormat
        {
            get => (DateTimeFormatInfo)GetValue(CultureDateTimeFormatProperty);
            set => SetValue(CultureDateTimeFormatProperty, value);
        }

        public static readonly DependencyProperty SelectedDateTimeProperty =
            DependencyProperty.Register("SelectedDateTime", typeof(System.DateTime), typeof(DateTimePicker),
                new FrameworkPropertyMetadata(System.DateTime.MinValue,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedDateTimeChanged));

        private static void OnSelectedDateTimeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        private void ApplyCulturalLayout()
        {
            // Both parts are checked for null because the format can change before the template
            // has been applied.
            if (_datePicker != null)
            {
                _datePicker.CultureDateTimeFormat = this.CultureDateTimeFormat;
            }

            if (_timePicker != null)
            {
                // The match on "H" is case-sensitive, so en-US "h:mm tt" gives 12-hour mode and
                // de-DE "HH:mm" gives 24-hour mode. A null format throws here when the time picker
                // exists.
                _timePicker.Is24HourFormat = this.CultureDateTimeFormat.ShortTimePattern.Contains("H");
            }
        }

        public System.DateTime SelectedDateTime
        {
            get => (System.DateTime)GetValue(SelectedDateTimeProperty);
            set => SetValue(SelectedDateTimeProperty, value);
        }

        [System.Obsolete("This control is not yet tested and is not ready for use.")]
        static DateTimePicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DateTimePicker), new FrameworkPropertyMetadata(typeof(DateTimePicker)));
        }

        public override void OnApplyTemplate()
        {
            _datePicker = (DatePicker)GetTemplateChild("PART_DatePicker");
            _timePicker = (TimePicker)GetTemplateChild("PART_TimePicker");
            base.OnApplyTemplate();
            // Runs after the parts are fetched, so freshly created pickers get the current format.
            ApplyCulturalLayout();
        }
    }
}
