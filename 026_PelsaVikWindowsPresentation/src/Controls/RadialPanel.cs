using System;
using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// Lays its children out evenly around a ring between <c>InnerRadius</c> and <c>OuterRadius</c>
    /// (inherited attached values, so a list can set them for the panel it hosts), the first at
    /// the top, going clockwise.
    /// </summary>
    public class RadialPanel : Panel
    {
        public static readonly DependencyProperty OuterRadiusProperty =
            DependencyProperty.RegisterAttached("OuterRadius", typeof(double), typeof(RadialPanel),
                new FrameworkPropertyMetadata(120d, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsMeasure));

        public static readonly DependencyProperty InnerRadiusProperty =
            DependencyProperty.RegisterAttached("InnerRadius", typeof(double), typeof(RadialPanel),
                new FrameworkPropertyMetadata(60d, FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsArrange));

        public static double GetOuterRadius(DependencyObject obj) => (double)obj.GetValue(OuterRadiusProperty);

        public static void SetOuterRadius(DependencyObject obj, double value) => obj.SetValue(OuterRadiusProperty, value);

        public static double GetInnerRadius(DependencyObject obj) => (double)obj.GetValue(InnerRadiusProperty);

        public static void SetInnerRadius(DependencyObject obj, double value) => obj.SetValue(InnerRadiusProperty, value);

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in InternalChildren)
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            var diameter = 2 * GetOuterRadius(this);
            return new Size(diameter, diameter);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var count = InternalChildren.Count;
            var center = new Point(finalSize.Width / 2, finalSize.Height / 2);
            var radius = (GetOuterRadius(this) + GetInnerRadius(this)) / 2;
            for (var i = 0; i < count; i++)
            {
                var child = InternalChildren[i];
                var angle = 2 * Math.PI * i / count;
                var x = center.X + radius * Math.Sin(angle) - child.DesiredSize.Width / 2;
                var y = center.Y - radius * Math.Cos(angle) - child.DesiredSize.Height / 2;
                child.Arrange(new Rect(new Point(x, y), child.DesiredSize));
            }

            return finalSize;
        }
    }
}
