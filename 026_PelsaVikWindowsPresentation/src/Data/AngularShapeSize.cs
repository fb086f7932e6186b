/*
 * Defines three attached double properties, Diameter, Thickness and Offset, that share one change
 * callback which turns them into the outer and inner radii of an AnnularShape. Any change
 * recomputes both radii from the current values of all three, so they can be set in any order.
 */
using System.Windows;
using PelsaVik.WindowsPresentation.Controls;

namespace PelsaVik.WindowsPresentation.Data
{
    internal class AngularShapeSize
    {
        /// <summary>
        /// Default 50, so with the other defaults a shape gets an outer radius of 25.
        /// </summary>
        public static readonly DependencyProperty DiameterProperty =
            DependencyProperty.RegisterAttached(
                "Diameter",
                typeof(double),
                typeof(AngularShapeSize),
                new PropertyMetadata(50d, OnSizeChanged));

        public static double GetOffset(DependencyObject obj)
        {
            return (double) obj.GetValue(OffsetProperty);
        }

        public static void SetOffset(DependencyObject obj, double value)
        {
            obj.SetValue(OffsetProperty, value);
        }

        /// <summary>
        /// Thickness is the gap between the outer and inner radius; the default of 1 gives a ring
        /// one unit wide.
        /// </summary>
        public static readonly DependencyProperty ThicknessProperty =
            DependencyProperty.RegisterAttached(
                "Thickness",
                typeof(double),
                typeof(AngularShapeSize),
                new PropertyMetadata(1d, OnSizeChanged));

        public static double GetThickness(DependencyObject obj)
        {
            return (double) obj.GetValue(ThicknessProperty);
        }

        public static void SetThickness(DependencyObject obj, double value)
        {
            obj.SetValue(ThicknessProperty, value);
        }

        /// <summary>
        /// Offset pulls the outer edge inward from half the diameter; the default of 0 leaves it
        /// there.
        /// </summary>
        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.RegisterAttached(
                "Offset",
                typeof(double),
                typeof(AngularShapeSize),
                new PropertyMetadata(0d, OnSizeChanged));

        public static double GetDiameter(DependencyObject obj)
        {
            return (double) obj.GetValue(DiameterProperty);
        }

        public static void SetDiameter(DependencyObject obj, double value)
        {
            obj.SetValue(DiameterProperty, value);
        }

        /// <summary>
        /// The element carrying these properties must be an AnnularShape, or the cast throws. WPF
        /// calls this only when a value changes, so defaults alone never set the radii.
        /// </summary>
        private static void OnSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var shape = (AnnularShape) d;
            double thickness = GetThickness(shape);
            double diameter = GetDiameter(shape);
            double offset = GetOffset(shape);

            // Example: diameter 50, offset 5 and thickness 10 give an outer radius of 20 and an
            // inner radius of 10.
            double outerRadius = diameter / 2 - offset;
            double innerRadius = outerRadius - thickness;

            // Clamping keeps both radii non-negative: diameter 10, offset 0 and thickness 8 give
            // an outer radius of 5 and an inner radius of -3, stored as 0.
            shape.OuterRadius = System.Math.Max(0, outerRadius);
            shape.InnerRadius = System.Math.Max(0, innerRadius);
        }
    }
}
