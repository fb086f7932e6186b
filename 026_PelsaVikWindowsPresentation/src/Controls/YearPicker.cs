/*
 * DatePicker that works as a year picker. When the drop-down opens, its calendar switches to
 * Decade view. As soon as the user drills into a year, so the mode becomes Year, it selects the
 * calendar's display date and closes. The mode handler is attached on each open and removed on
 * each close, so it is never attached twice.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PelsaVik.WindowsPresentation.Controls
{
    public class YearPicker : System.Windows.Controls.DatePicker
    {
        public YearPicker()
        {
            CalendarClosed += StartDatePicker_CalendarClosed;
            CalendarOpened += StartDatePicker_CalendarOpened;
        }

        private void StartDatePicker_CalendarOpened(object sender, RoutedEventArgs e)
        {
            var picker = (System.Windows.Controls.DatePicker)sender;
            // Relies on the DatePicker template containing a Popup named PART_Popup whose child is
            // the Calendar.
            var popup = (Popup)picker.Template.FindName("PART_Popup", picker);
            var component = (System.Windows.Controls.Calendar)popup.Child;
            component.DisplayModeChanged += StartCalender_DisplayModeChanged;
            // Set after subscribing. The handler ignores this change because the new mode is
            // Decade, not Year.
            component.DisplayMode = CalendarMode.Decade;
        }

        private void StartCalender_DisplayModeChanged(object sender, CalendarModeChangedEventArgs e)
        {
            var calendar = (Calendar)sender;
            if (calendar.DisplayMode != CalendarMode.Year)
                return;
            // Takes the whole DisplayDate, so its month and day come along with the chosen year.
            // Closing the drop-down then runs the CalendarClosed handler.
            calendar.SelectedDate = new DateTime?(calendar.DisplayDate);
            IsDropDownOpen = false;
        }

        private void StartDatePicker_CalendarClosed(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.DatePicker picker = (System.Windows.Controls.DatePicker)sender;
            Popup popup = (Popup)picker.Template.FindName("PART_Popup", picker);
            System.Windows.Controls.Calendar component = (System.Windows.Controls.Calendar)popup.Child;
            // Pairs with the subscription made on open, so reopening does not stack handlers.
            component.DisplayModeChanged -= StartCalender_DisplayModeChanged;
        }
    }
}
