/*
 * Attached property that shifts an element left or right by half its own width, so its centre
 * lands on the edge it was aligned to. The margin is recomputed on every SizeChanged of the
 * element.
 */
using System.Windows;

namespace PelsaVik.WindowsPresentation.Behaviors
{
    public static class CenterOnEdgeBehavior
    {
        public static readonly DependencyProperty CenterOnProperty =
            DependencyProperty.RegisterAttached("CenterOn", typeof(HorizontalAlignment), typeof(CenterOnEdgeBehavior),
                                                new UIPropertyMetadata(HorizontalAlignment.Left, OnCenterOnChanged));

        private static void OnCenterOnChanged(
            DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = d as FrameworkElement;
            if (element != null)
            {
                // The lambda captures e, so it applies the value from this change, and each change
                // adds one more handler. The callback runs only when the value changes, and the
                // default is Left, so an element must get a value different from its current one
                // before any handler exists.
                element.SizeChanged += (sender, args) =>
                {
                    // For an ActualWidth of 80 this is -40, giving Margin (-40,0,0,0) for Left or
                    // (0,0,-40,0) for Right. Center and Stretch leave Margin as it is.
                    double width = element.ActualWidth / -2;

                    switch ((HorizontalAlignment)e.NewValue)
                    {
                        case HorizontalAlignment.Left:
                            element.Margin = new Thickness(width, 0, 0, 0);
                            break;
                        case HorizontalAlignment.Right:
                            element.Margin = new Thickness(0, 0, width, 0);
                            break;
                    }
                };
            }
        }

        public static HorizontalAlignment GetCenterOn(DependencyObject element)
        {
            return (HorizontalAlignment) element.GetValue(CenterOnProperty);
        }

        public static void SetCenterOn(DependencyObject element, HorizontalAlignment value)
        {
            element.SetValue(CenterOnProperty, value);
        }
    }
}
