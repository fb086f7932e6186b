/*
 * Chooses a brush for one stepper item from a multi-binding whose first value is the Stepper and
 * whose second is the item. The Stepper names the item's boolean properties, which are read by
 * reflection. A missing property or a null item counts as false. Only one-way binding is
 * supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace PelsaVik.WindowsPresentation.Controls;

public class IsCompleteToColorConverter : IMultiValueConverter
{
    public Brush ErroredBrush { get; set; } = Brushes.Red;
    public Brush CompleteBrush { get; set; }
    public Brush IncompleteBrush { get; set; }
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        var stepper = values[0] as Stepper;
        object item = values[1];

        // The error check runs first, so an item that is both errored and complete gets
        // ErroredBrush.
        if (!string.IsNullOrEmpty(stepper?.IsErrorMemberPath))
        {
            if ((bool)(item?.GetType().GetProperty(stepper?.IsErrorMemberPath)?.GetValue(item, null) ?? false))
            {
                return ErroredBrush;
            }
        }

        // An empty path matches no property, so the value falls back to false and IncompleteBrush
        // is returned.
        string isCompleteMemberPath = stepper?.IsCompleteMemberPath ?? string.Empty;
        if (!(bool)(item?.GetType().GetProperty(isCompleteMemberPath)?.GetValue(item, null) ?? false))
        {
            return IncompleteBrush;
        }

        return CompleteBrush;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotImplementedException();
}
