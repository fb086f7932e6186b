/*
 * Adds an optional days spinner to the time picker. ShowDays toggles that spinner's visibility.
 * When days are shown, the hours spinner switches to a looping 0–23 range whose rollovers advance
 * the days. A spinner change rebuilds the TimeSpan with its days. A SelectedValue change sets the
 * days spinner and then lets the base class set the rest, and ShownDays keeps the hours to the
 * remainder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.WindowsPresentation.Controls
{
    public class TimeSpanPicker : TimePickerBase
	{
		/// <summary>
		/// These are separate from the base class's private fields for the same parts and are
		/// filled by this class's OnApplyTemplate.
		/// </summary>
		private Spinner _hoursSpinner;
		private Spinner _daysSpinner;
		private Spinner _minutesSpinner;
		private Spinner _secondsSpinner;
		
		public bool ShowDays
		{
			get => (bool)GetValue(ShowDaysProperty);
			set => SetValue(ShowDaysProperty, value);
		}

		public static readonly DependencyProperty ShowDaysProperty;

		private static void OnShowDaysChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var timePicker = (TimeSpanPicker)d;
			timePicker.UpdateDaysSpinnerVisibility();
		}

		private void UpdateDaysSpinnerVisibility()
		{
			// Does nothing until the base class holds all three of its spinners.
			if (!TemplateApplied())
				return;

			if (_daysSpinner != null)
				_daysSpinner.Visibility = ShowDays ? Visibility.Visible : Visibility.Collapsed;

			if (_hoursSpinner != null)
			{
				// With days shown, hours loop over 0–23, and OnHoursLoopedPastMax carries
				// rollovers into days. Otherwise hours return to 0 to MaxHours - 1.
				_hoursSpinner.LoopCollection = ShowDays;
				_hoursSpinner.SpinnerItems = ShowDays ? new List<int>(Enumerable.Range(0, 24)) : HoursSpinnerItems;
			}
		}

		public override void OnApplyTemplate()
		{
			_daysSpinner = (Spinner)GetTemplateChild("PART_DaysSpinner");
			_hoursSpinner = (Spinner)GetTemplateChild("PART_HoursSpinner");
			_minutesSpinner = (Spinner)GetTemplateChild("PART_MinutesSpinner");
			_secondsSpinner = (Spinner)GetTemplateChild("PART_SecondsSpinner");

			// Offers days 0 to 364.
			if (_daysSpinner != null)
				_daysSpinner.SpinnerItems = new List<int>(Enumerable.Range(0, 365));
			
			UpdateDaysSpinnerVisibility();
			
			// These handlers sit alongside those the base class attaches to the same parts in
			// base.OnApplyTemplate.
			SubscribeToSpinners();
			Unloaded -= OnPickerUnloaded;
			Unloaded += OnPickerUnloaded;
			Loaded -= OnPickerLoaded;
			Loaded += OnPickerLoaded;
			
			base.OnApplyTemplate();
		}

		internal override void OnSpinnerSelectedItemChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var days = DaysSpinnerSelectedItem();
			var hours = HoursSpinnerSelectedItem();
			var minutes = MinutesSpinnerSelectedItem();
			var seconds = SecondsSpinnerSelectedItem();

			// Days 1, hours 2, minutes 30 and seconds 0 give 1.02:30:00.
			var newTime = new TimeSpan(days, hours, minutes, seconds);

			if (newTime != SelectedValue)
			{
				SelectedValue = newTime;	
			}
		}

		internal override void OnSelectedValueChanged()
		{
			// Unlike the base method, this part runs even before the template is applied, because
			// its helpers check for null.
			UnsubscribeToSpinners();

			if (_daysSpinner != null)
				_daysSpinner.SelectedItem = ShownDays();
			
			SubscribeToSpinners();
			
			// The base method then sets the hours to the total hours less 24 times the same
			// ShownDays value.
			base.OnSelectedValueChanged();
		}

		// Shown days hold the days, so they are left out of the hours.
		internal override int ShownDays() => _daysSpinner != null && ShowDays ? SelectedValue.Days : 0;

		private void OnPickerUnloaded(object sender, RoutedEventArgs e)
		{
			UnsubscribeToSpinners();
		}

		private void OnPickerLoaded(object sender, RoutedEventArgs e)
		{
			UnsubscribeToSpinners();
			SubscribeToSpinners();
		}

		private void SubscribeToSpinners()
		{
			if (_daysSpinner != null)
				_daysSpinner.SelectedItemChanged += OnSpinnerSelectedItemChanged;

			if (_hoursSpinner != null)
				_hoursSpinner.LoopedPastEnd += OnHoursLoopedPastMax;
		}
		
		private void UnsubscribeToSpinners()
		{
			if (_daysSpinner != null)
				_daysSpinner.SelectedItemChanged -= OnSpinnerSelectedItemChanged;

			if (_hoursSpinner != null)
				_hoursSpinner.LoopedPastEnd -= OnHoursLoopedPastMax;
		}

		private void OnHoursLoopedPastMax(object sender, LoopedPastEndEventArgs e)
		{
			if (_daysSpinner != null)
				_daysSpinner.SelectedItem = DaysSpinnerSelectedItem() + e.LoopsPastEnd;
		}
		
		private int DaysSpinnerSelectedItem()
		{
			// Returns 0 when the days spinner is missing or its item is not an int.
			return (_daysSpinner?.SelectedItem as int?) ?? default;
		}
		
		
		[Obsolete("This control is not yet tested and is not ready for use.")]
		static TimeSpanPicker()
		{
			// ShowDays defaults to false, so the days spinner starts collapsed.
			ShowDaysProperty = DependencyProperty.Register("ShowDays", typeof(bool), typeof(TimeSpanPicker),
				new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange, OnShowDaysChanged));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeSpanPicker),
				new FrameworkPropertyMetadata(typeof(TimeSpanPicker)));
		}
		
	}
}
