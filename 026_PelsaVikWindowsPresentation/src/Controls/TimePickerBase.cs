/*
 * Edits a TimeSpan through three template spinners for hours, minutes and seconds. OnApplyTemplate
 * fetches the spinner parts, fills their item lists and attaches handlers. A spinner change
 * rebuilds a TimeSpan and writes SelectedValue. A SelectedValue change writes the spinners back,
 * with handlers detached so those writes do not feed back. When seconds loop past their end the
 * minutes advance, and when minutes loop past their end the hours advance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.WindowsPresentation.Controls
{
	public abstract class TimePickerBase : Control
	{
		/// <summary>
		/// Registered in the static constructor with a zero TimeSpan default; every change runs
		/// OnSelectedValueChanged.
		/// </summary>
		public static readonly DependencyProperty SelectedValueProperty;
		/// <summary>
		/// Defaults to 2400 and sets how many entries the hours spinner gets.
		/// </summary>
		public static readonly DependencyProperty MaxHoursProperty;
		/// <summary>
		/// Null until OnApplyTemplate finds the matching template parts; TemplateApplied is true
		/// only once all three are set.
		/// </summary>
		private Spinner _hoursSpinner;
		private Spinner _minutesSpinner;
		private Spinner _secondsSpinner;

		public string DaysDisplayLabel => "Days";

		public string HoursDisplayLabel => "Hours";

		public string MinutesDisplayLabel => "Minutes";

		public string SecondsDisplayLabel => "Seconds";

		/// <summary>
		/// Takes the first letter of the display label, upper-cased, so "Hours" gives "H".
		/// </summary>
		public string DaysAbbreviatedLabel => DaysDisplayLabel?.Substring(0, 1)?.ToUpper();

		public string HoursAbbreviatedLabel => HoursDisplayLabel?.Substring(0, 1)?.ToUpper();

		public string MinutesAbbreviatedLabel => MinutesDisplayLabel?.Substring(0, 1)?.ToUpper();

		public string SecondsAbbreviatedLabel => SecondsDisplayLabel?.Substring(0, 1)?.ToUpper();

		/// <summary>
		/// Builds a new list of 0 to 59 on each get.
		/// </summary>
		public List<int> MinutesSecondsSpinnerItems => new List<int>(Enumerable.Range(0, 60));
        /// <summary>
        /// Holds 0 to MaxHours - 1, so the default gives 0 to 2399; Enumerable.Range throws
        /// ArgumentOutOfRangeException if MaxHours is negative.
        /// </summary>
        public List<int> HoursSpinnerItems => new List<int>(Enumerable.Range(0, MaxHours));

        public int MaxHours
		{
			get => (int)GetValue(MaxHoursProperty);
			set => SetValue(MaxHoursProperty, value);
		}

		public TimeSpan SelectedValue
		{
			get => (TimeSpan)GetValue(SelectedValueProperty);
			set => SetValue(SelectedValueProperty, value);
		}

		/// <summary>
		/// The instance hook runs before the public event, so subscribers see the spinners already
		/// updated.
		/// </summary>
		private static void OnSelectedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var timePicker = (TimePickerBase)d;
			timePicker.OnSelectedValueChanged();
			timePicker.SelectedValueChanged?.Invoke(timePicker, e);
		}

		

		private static void OnMaxHoursChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var timePicker = (TimePickerBase)d;

		}
		
		static TimePickerBase()
		{
			SelectedValueProperty = DependencyProperty.Register("SelectedValue", typeof(TimeSpan), typeof(TimePickerBase),
				new FrameworkPropertyMetadata(default(TimeSpan), FrameworkPropertyMetadataOptions.AffectsArrange, OnSelectedValueChanged));
			
			MaxHoursProperty = DependencyProperty.Register("MaxHours", typeof(int), typeof(TimePickerBase),
				new FrameworkPropertyMetadata(2400, FrameworkPropertyMetadataOptions.AffectsArrange, OnMaxHoursChanged));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(TimePickerBase),
				new FrameworkPropertyMetadata(typeof(TimePickerBase)));
			
		}
		
		/// <summary>
		/// Guards the methods that dereference all three spinner fields.
		/// </summary>
		internal virtual bool TemplateApplied()
		{
			return _hoursSpinner != null && _minutesSpinner != null && _secondsSpinner != null;
		}

		public virtual event DependencyPropertyChangedEventHandler SelectedValueChanged;

		public override void OnApplyTemplate()
		{
			// Detaches from the previous spinners before the fields are replaced, so a reapplied
			// template leaves no handlers on old parts.
			if (TemplateApplied())
				UnsubscribeToSpinners();
			_hoursSpinner = (Spinner)GetTemplateChild("PART_HoursSpinner");
			_minutesSpinner = (Spinner)GetTemplateChild("PART_MinutesSpinner");
			_secondsSpinner = (Spinner)GetTemplateChild("PART_SecondsSpinner");

			// The style sets the TextBlock text to the current culture's time separator and is
			// stored in the control's resources under a fixed key.
			var resource = new Style(typeof(TextBlock));
			resource.Setters.Add(new Setter(TextBlock.TextProperty,
				CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator));
			this.Resources["TimeSeparatorTextBlockStyle"] = resource;
			
			SetUpSpinners();
			SubscribeToSpinners();
			// Spinner handlers are detached when the control unloads and attached again when it loads.
			Unloaded -= OnUnloaded;
			// Removing before adding keeps one handler attached even when the template is applied
			// more than once.
			Unloaded += OnUnloaded;
			Loaded -= OnLoaded;
			Loaded += OnLoaded;
			
			base.OnApplyTemplate();
		}

		private void OnUnloaded(object sender, RoutedEventArgs e)
		{
			UnsubscribeToSpinners();
		}

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			if (!TemplateApplied())
				return;
			// Detaching first keeps handlers from doubling if Unloaded did not run before this
			// Loaded.
			UnsubscribeToSpinners();
			SubscribeToSpinners();
		}

		private void SubscribeToSpinners()
		{
			_hoursSpinner.SelectedItemChanged += OnSpinnerSelectedItemChanged;
			_minutesSpinner.SelectedItemChanged += OnSpinnerSelectedItemChanged;
			_secondsSpinner.SelectedItemChanged += OnSpinnerSelectedItemChanged;

			_secondsSpinner.LoopedPastEnd += OnSecondsLoopedPastEnd;
			_minutesSpinner.LoopedPastEnd += OnMinutesLoopedPastEnd;
		}

		private void OnSecondsLoopedPastEnd(object sender, LoopedPastEndEventArgs e)
		{
			// Carries the loop count reported by the seconds spinner into the minutes spinner.
			_minutesSpinner.SafeAdjustSelected(e.LoopsPastEnd);
		}

		private void OnMinutesLoopedPastEnd(object sender, LoopedPastEndEventArgs e)
		{
			_hoursSpinner.SafeAdjustSelected(e.LoopsPastEnd);
		}

		internal int HoursSpinnerSelectedItem()
		{
			// Returns 0 when the spinner is missing or its item is not an int.
			return (_hoursSpinner?.SelectedItem as int?) ?? default;
		}

		internal int MinutesSpinnerSelectedItem()
		{
			return (_minutesSpinner.SelectedItem as int?) ?? default;
		}

		internal int SecondsSpinnerSelectedItem()
		{
			return (_secondsSpinner?.SelectedItem as int?) ?? default;
		}

		private void UnsubscribeToSpinners()
		{
			_hoursSpinner.SelectedItemChanged -= OnSpinnerSelectedItemChanged;
			_minutesSpinner.SelectedItemChanged -= OnSpinnerSelectedItemChanged;
			_secondsSpinner.SelectedItemChanged -= OnSpinnerSelectedItemChanged;

			_secondsSpinner.LoopedPastEnd -= OnSecondsLoopedPastEnd;
			_minutesSpinner.LoopedPastEnd -= OnMinutesLoopedPastEnd;
		}

		internal virtual void OnSelectedValueChanged()
		{
			if (!TemplateApplied())
				return;

			// While detached, the assignments below cannot run OnSpinnerSelectedItemChanged and
			// rebuild SelectedValue from a half-written set of spinners.
			UnsubscribeToSpinners();

			// Hours are the total hours less the days a days spinner shows. With no days
			// shown, 1 day 2 hours shows as 26 hours.
			_secondsSpinner.SelectedItem = SelectedValue.Seconds;
			_minutesSpinner.SelectedItem = SelectedValue.Minutes;
			// With a days spinner showing 1 day, 1.02:30:00 gives (int)26.5 = 26, less 24, so the
			// hours spinner shows 2.
			_hoursSpinner.SelectedItem = (int)SelectedValue.TotalHours - 24 * ShownDays();
			SubscribeToSpinners();
		}

		/// <summary>
		/// Days shown by a days spinner of a subclass; the base has none.
		/// </summary>
		internal virtual int ShownDays() => 0;

		/// <summary>
		/// A delegate made from this virtual method calls the override, so a subclass sees every
		/// spinner change. Days stay 0 here, and TimeSpan normalizes larger hours, so 26 hours
		/// becomes 1.02:00:00. SelectedValue is written only when the value differs.
		/// </summary>
		internal virtual void OnSpinnerSelectedItemChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var days = 0;
			var hours = HoursSpinnerSelectedItem();
			var minutes = MinutesSpinnerSelectedItem();
			var seconds = SecondsSpinnerSelectedItem();
			var newTime = new TimeSpan(days, hours, minutes, seconds);

			if (newTime != SelectedValue)
			{
				SelectedValue = newTime;
			}
		}

		private void SetUpSpinners()
		{
			// Each getter call builds a new list, so the minutes and seconds spinners get separate
			// lists, and the hours list uses MaxHours as it is at this moment.
			_hoursSpinner.SpinnerItems = HoursSpinnerItems;
			_minutesSpinner.SpinnerItems = MinutesSecondsSpinnerItems;
			_secondsSpinner.SpinnerItems = MinutesSecondsSpinnerItems;
		}
		
	}
}
