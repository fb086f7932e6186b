/*
 * Edits a DateTime through three Spinner template parts for day, month and year, keeping
 * SelectedDate and the spinners in step in both directions. OnApplyTemplate fetches the parts and
 * lays them out for CultureDateTimeFormat: month names, separator text style and column order. On
 * Loaded the spinners are filled and their SpinnerTurned events attached, and on Unloaded the
 * events are detached. A turn shifts SelectedDate by the event's Delta, and each SelectedDate
 * change flows back through SyncSpinners to reselect each spinner's item.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls.Primitives;
using System.Linq;

namespace PelsaVik.WindowsPresentation.Controls;

/// <summary>
/// Represents the DatePicker.
/// </summary>
public class DatePicker : Control
{
  /// <summary>
  /// Read once when the type is initialized, so it reflects the culture current at that moment and
  /// is the default CultureDateTimeFormat for every instance.
  /// </summary>
  private static readonly DateTimeFormatInfo CurrentCultureDateTimeFormat = CultureInfo.CurrentCulture.DateTimeFormat;

  /// <summary>
  /// Identifies the <see cref="SelectedDateProperty"/> dependency property.
  /// </summary>
  public static readonly DependencyProperty SelectedDateProperty =
    DependencyProperty.Register("SelectedDate", typeof(DateTime), typeof(DatePicker),
    new FrameworkPropertyMetadata(DateTime.Now, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedDateChanged));

  /// <summary>
  /// Template parts, null until OnApplyTemplate finds them, which is why the layout and sync
  /// methods check for null.
  /// </summary>
  private Spinner _monthSpinner;
  private Spinner _daysSpinner;
  private Spinner _yearSpinner;

  /// <summary>
  /// Dates offered by the day spinner: 730 consecutive days from 365 before to 364 after a center
  /// date, each carrying the center's time of day; null until first built.
  /// </summary>
  private List<DateTime> _dayRange;

  /// <summary>
  /// Runs on every change of SelectedDate, including those made by the spinner handlers, so the
  /// spinners follow both bindings and their own turns.
  /// </summary>
  private static void OnSelectedDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
  {
    if (d as DatePicker is { } datePicker)
    {
      datePicker.SyncSpinners();
    }
  }

  /// <summary>
  /// Identifies the <see cref="CultureDateTimeFormatProperty"/> dependency property.
  /// </summary>
  public static readonly DependencyProperty CultureDateTimeFormatProperty =
    DependencyProperty.Register("CultureDateTimeFormat", typeof(DateTimeFormatInfo), typeof(DatePicker),
    new FrameworkPropertyMetadata(CurrentCultureDateTimeFormat, CultureDateTimeFormatChanged));

  private static void CultureDateTimeFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
  {
    if (d as DatePicker is { } datePicker)
    {
      datePicker.ApplyCulturalLayout();
    }
  }

  /// <summary>
  /// Gets or set the date time format as used by selected culture.
  /// </summary>
  public DateTimeFormatInfo CultureDateTimeFormat
  {
    get => (DateTimeFormatInfo)GetValue(CultureDateTimeFormatProperty);
    set => SetValue(CultureDateTimeFormatProperty, value);
  }

  /// <summary>
  /// Gets or set the current date.
  /// </summary>
  public DateTime SelectedDate
  {
    get => (DateTime)GetValue(SelectedDateProperty);
    set => SetValue(SelectedDateProperty, value);
  }

  /// <summary>
  /// Initializes static members of the <see cref="DatePicker"/> class.
  /// </summary>
  [Obsolete("This control is not yet tested and is not ready for use.")]
  static DatePicker()
  {
    DefaultStyleKeyProperty.OverrideMetadata(typeof(DatePicker),
      new FrameworkPropertyMetadata(typeof(DatePicker)));
  }

  /// <summary>
  /// A part missing from the template leaves its field null, while a part of another type makes the
  /// cast throw InvalidCastException.
  /// </summary>
  public override void OnApplyTemplate()
  {
    _monthSpinner = (Spinner)GetTemplateChild("PART_MonthsSpinner");
    _daysSpinner = (Spinner)GetTemplateChild("PART_DaysSpinner");
    _yearSpinner = (Spinner)GetTemplateChild("PART_YearsSpinner");
    ApplyCulturalLayout();

    // Handlers are removed before being added so that a reapplied template does not attach them
    // twice.
    Loaded -= OnLoaded;
    Loaded += OnLoaded;
    Unloaded -= OnUnloaded;
    Unloaded += OnUnloaded;

    base.OnApplyTemplate();
  }

  private void ApplyCulturalLayout()
  {
    SetUpMonthSpinner();
    AddSeparatorStyle();
    FormatDateOrder();
  }

  private void AddSeparatorStyle()
  {
    // ResourceDictionary.Add throws on a duplicate key, so an existing entry is removed first,
    // letting a culture change replace the separator style.
    const string key = "DateSeparatorTextBlockStyle";
    if(Resources.Contains(key))
    {
      Resources.Remove(key);
    }
    var style = new Style(typeof(TextBlock));
    style.Setters.Add(new Setter(TextBlock.TextProperty, CultureDateTimeFormat.DateSeparator));
    Resources.Add(key, style);
  }

  private void FormatDateOrder()
  {
    // Maps a unit's position in the reduced pattern (0, 1, 2) to grid columns 1, 3 and 5.
    var mapping = new Dictionary<int, int>()
    {
      {0,1},
      {1,3},
      {2,5}
    };

    string datePattern = GetDateUnitOrder(CultureDateTimeFormat.ShortDatePattern);

    // Example: "M/d/yyyy" reduces to "MDY", giving months column 1, days 3 and years 5, while
    // "dd.MM.yyyy" gives "DMY", so days 1, months 3 and years 5. A pattern lacking a unit makes
    // IndexOf return -1, which is not a key, so the lookup throws KeyNotFoundException.
    var days = mapping[datePattern.IndexOf("D")];
    var months = mapping[datePattern.IndexOf("M")];
    var years = mapping[datePattern.IndexOf("Y")];

    // A column is only rewritten when it differs from the wanted one.
    if (_daysSpinner != null && (int)_daysSpinner.GetValue(Grid.ColumnProperty) != days)
    {
      _daysSpinner.ClearValue(Grid.ColumnProperty);
      _daysSpinner.SetValue(Grid.ColumnProperty, days);
    }

    if (_monthSpinner != null &&(int)_monthSpinner.GetValue(Grid.ColumnProperty) != months)
    {
      _monthSpinner.ClearValue(Grid.ColumnProperty);
      _monthSpinner.SetValue(Grid.ColumnProperty, months);
    }

    if (_yearSpinner != null &&(int)_yearSpinner.GetValue(Grid.ColumnProperty) != years)
    {
      _yearSpinner.ClearValue(Grid.ColumnProperty);
      _yearSpinner.SetValue(Grid.ColumnProperty, years);
    }

    // Keeps the first occurrence of each unit letter, ignoring case, and drops every other
    // character, so repeated letters and separators vanish.
    static string GetDateUnitOrder(string datePattern)
    {
      var datePatternSB = new StringBuilder();
      foreach (var c in datePattern)
      {
        switch (c)
        {
          case 'd':
          case 'D':
            if (!datePatternSB.ToString().Contains('D'))
              datePatternSB.Append('D');
            break;
          case 'M':
          case 'm':
            if (!(datePatternSB.ToString().Contains('M')))
              datePatternSB.Append('M');
            break;
          case 'y':
          case 'Y':
            if (!(datePatternSB.ToString().Contains('Y')))
              datePatternSB.Append('Y');
            break;
        }
      }
      return datePatternSB.ToString();
    }
  }

  private void OnUnloaded(object sender, RoutedEventArgs e) => UnsubscribeToSpinners();

  private void OnLoaded(object sender, RoutedEventArgs e)
  {
    SetUpSpinners();
    SubscribeToSpinners();
  }

  private void SetUpSpinners()
  {
    // The day range must exist before SyncSelectedDay searches it.
    SetUpDaySpinner(SelectedDate);
    SyncSelectedDay();

    SetUpMonthSpinner();
    SetUpYearSpinner();
  }

  private void SyncSpinners()
  {
    // only regenerate new ranges if SelectedDate is out of bounds.
    if (_dayRange == null || !IsInRange(SelectedDate))
    {
      SetUpDaySpinner(SelectedDate);
    }
    // The day is reselected even without a rebuild, because SelectedItem must point at the
    // matching entry of the current range.
    SyncSelectedDay();
    SyncSelectedMonth();
    SyncSelectedYear();
  }

  private bool IsInRange(DateTime date)
  {
    // Compares full DateTime values, time of day included, against the earliest and latest
    // entries.
    return date >= _dayRange.Min() && date <= _dayRange.Max();
  }

  private void SubscribeToSpinners()
  {
    _monthSpinner.SpinnerTurned += MonthSpinnerTurned;
    _daysSpinner.SpinnerTurned += DaySpinnerTurned;
    _yearSpinner.SpinnerTurned += YearSpinnerTurned;
  }

  private void YearSpinnerTurned(object s, SpinnerSpunEventArgs e)
  {
    // Setting SelectedDate fires OnSelectedDateChanged, which already resyncs the spinners. The
    // day range is then rebuilt around the new date anyway, so the window recenters on every year
    // turn.
    SelectedDate = SelectedDate.AddYears(e.Delta);
    SetUpDaySpinner(SelectedDate);
    SyncSelectedMonth();
    SyncSelectedDay();
  }

  private void DaySpinnerTurned(object s, SpinnerSpunEventArgs e)
  {
    SelectedDate = SelectedDate.AddDays(e.Delta);
    SyncSelectedMonth();
  }

  private void MonthSpinnerTurned(object s, SpinnerSpunEventArgs e)
  {
    // AddMonths clamps the day to the target month's length, for example 31 January plus one month
    // gives 28 or 29 February.
    SelectedDate = SelectedDate.AddMonths(e.Delta);
    SyncSelectedDay();
  }

  private void UnsubscribeToSpinners()
  {
    _monthSpinner.SpinnerTurned -= MonthSpinnerTurned;
    _daysSpinner.SpinnerTurned -= DaySpinnerTurned;
    _yearSpinner.SpinnerTurned -= YearSpinnerTurned;
  }

  private void SetUpDaySpinner(DateTime centerDate)
  {
    const int dayWindow = 365;
    // Near DateTime.MinValue the center moves 365 days later, so subtracting 365 days cannot fall
    // below MinValue, which would throw.
    centerDate = centerDate.Date < DateTime.MinValue.AddDays(dayWindow) ? centerDate.AddDays(dayWindow) : centerDate;

    // Range(-365, 730) yields offsets -365 through 364.
    _dayRange = Enumerable.Range(dayWindow * -1, dayWindow * 2).Select(x => centerDate.AddDays(x)).ToList();

    if (_daysSpinner != null)
    {
      _daysSpinner.StringFormat = "dd";
      _daysSpinner.SpinnerItems = _dayRange;
    }
  }

  private void SetUpYearSpinner()
  {
    // Range takes a start and a count, so this lists years 1 through 9999.
    _yearSpinner.SpinnerItems = Enumerable.Range(DateTime.MinValue.Year, DateTime.MaxValue.Year).ToList();
    _yearSpinner.SelectedItem = SelectedDate.Year;
  }

  private void SetUpMonthSpinner()
  {
    if (_monthSpinner != null)
    {
      // Empty names are dropped from the 13-entry AbbreviatedMonthNames array.
      _monthSpinner.SpinnerItems = new List<string>(CultureDateTimeFormat.AbbreviatedMonthNames.Where(x => !string.IsNullOrEmpty(x)));
    }
    SyncSelectedMonth();
  }

  private void SyncSelectedMonth()
  {
    if (_monthSpinner != null)
    {
      // Month runs from 1 to 12, so the index stays within the first twelve names.
      _monthSpinner.SelectedItem = CultureDateTimeFormat.AbbreviatedMonthNames[SelectedDate.Month - 1];
    }
  }

  private void SyncSelectedDay()
  {
    if (_daysSpinner != null)
    {
      // Matches on the date part only. If SelectedDate lies outside the range, FirstOrDefault
      // yields default(DateTime), which is DateTime.MinValue.
      _daysSpinner.SelectedItem = _dayRange.FirstOrDefault(x => x.Date == SelectedDate.Date);
    }
  }

  private void SyncSelectedYear()
  {
    if (_yearSpinner != null)
    {
      _yearSpinner.SelectedItem = SelectedDate.Year;
    }
  }
}
