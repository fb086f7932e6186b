/*
 * Extension methods measure a Stepper's template parts to find the usable track width. A missing
 * stepper or template part counts as zero width.
 */
using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.WindowsPresentation.Controls;

// ReSharper disable once InconsistentNaming
internal static class StepperHelpers
{
    public static double GetAvailableWidth(this Stepper? stepper)
    {
        double width = ((FrameworkElement?)stepper)?.ActualWidth ?? 0;
        double firstItemWidth = stepper?.GetFirstStepWidth() ?? 0;
        double lastItemWidth = stepper?.GetLastStepWidth() ?? 0;
        // Half of each end step is removed, so the span runs between the end steps' midpoints. For
        // example, width 400 with a first step of 40 and a last of 60 gives 400 - 20 - 30 = 350.
        return width - firstItemWidth / 2 - lastItemWidth / 2;
    }

    public static double GetFirstStepWidth(this Stepper? stepper) => stepper?.GetTemplateChild<Grid>("PART_FirstItem")?.ActualWidth ?? 0;

    public static double GetLastStepWidth(this Stepper? stepper) => stepper?.GetTemplateChild<Border>("PART_LastItemPlaceHolder")?.ActualWidth ?? 0;
}
