/*
 * A Decorator that draws a filled, stroked frame around its single child and sizes itself as the
 * child plus border and padding. When AnchorPoint lies outside the frame, OnRender draws a
 * geometry built from the frame and that point; otherwise it draws a plain rounded rectangle.
 * Brush and thickness changes clear a cached, frozen pen that the anchored branch reuses between
 * renders, and the validation callbacks reject negative sizes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PelsaVik.Desktop.Common.Controls;

public partial class Callout : Decorator
{
    /// <summary>
    /// Pen cached for the anchored shape only; null means OnRender builds and freezes a new one on
    /// the next pass, which is why BorderBrush and BorderThickness changes reset it.
    /// </summary>
    private Pen _pen;

    /// <summary>
    /// Used as both the X and Y radius of the rounded rectangle; IsValuePositive rejects negative
    /// values but accepts zero.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
        nameof(CornerRadius), typeof(double), typeof(Callout),
        new FrameworkPropertyMetadata(
            0.0,
            FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsRender),
        IsValuePositive);

    /// <summary>
    /// Shares Panel's Background property through AddOwner; with SubPropertiesDoNotAffectRender,
    /// only assigning a different brush re-renders through this metadata.
    /// </summary>
    public static readonly DependencyProperty BackgroundProperty =
        Panel.BackgroundProperty.AddOwner(
            typeof(Callout),
            new FrameworkPropertyMetadata(
                null,
                FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender));

    public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register(
        nameof(Padding), typeof(Thickness), typeof(Callout),
        new FrameworkPropertyMetadata(
            default(Thickness),
            FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure),
        IsThicknessValid);

    /// <summary>
    /// Null means the plain rounded rectangle; a point inside the frame also falls back to it.
    /// </summary>
    public static readonly DependencyProperty AnchorPointProperty = DependencyProperty.Register(
        nameof(AnchorPoint), typeof(Point?), typeof(Callout),
        new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.AffectsRender,
            AnchorPointChangedCallback));

    public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register(
        nameof(BorderBrush), typeof(Brush), typeof(Callout),
        new FrameworkPropertyMetadata(
            null,
            FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.SubPropertiesDoNotAffectRender,
            OnClearPenCache));

    /// <summary>
    /// Serves both as the pen width in OnRender and as the space MeasureOverride adds around the
    /// child.
    /// </summary>
    public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register(
        nameof(BorderThickness), typeof(double), typeof(Callout),
        new FrameworkPropertyMetadata(
            0.0,
            FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure,
            OnClearPenCache),
        IsValuePositive);

    private static void AnchorPointChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((Callout)d).InvalidateVisual();
    }

    public Brush BorderBrush
    {
        get => (Brush)GetValue(BorderBrushProperty);
        set => SetValue(BorderBrushProperty, value);
    }

    public Brush Background
    {
        get => (Brush)GetValue(BackgroundProperty);
        set => SetValue(BackgroundProperty, value);
    }

    public Point? AnchorPoint
    {
        get => (Point?)GetValue(AnchorPointProperty);
        set => SetValue(AnchorPointProperty, value);
    }

    public double BorderThickness
    {
        get => (double)GetValue(BorderThicknessProperty);
        set => SetValue(BorderThicknessProperty, value);
    }

    public Thickness Padding
    {
        get => (Thickness)GetValue(PaddingProperty);
        set => SetValue(PaddingProperty, value);
    }

    public double CornerRadius
    {
        get => (double)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    /// <summary>
    /// Every side must be zero or more for Padding to be accepted.
    /// </summary>
    private static bool IsThicknessValid(object value)
    {
        var thickness = (Thickness)value;
        return thickness.Left >= 0 && thickness.Bottom >= 0 && thickness.Right >= 0 && thickness.Top >= 0;
    }

    private static void OnClearPenCache(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((Callout)d).ClearPenCache();
    }

    private void ClearPenCache()
    {
        _pen = null;
    }

    /// <summary>
    /// Zero passes, so "positive" here means non-negative.
    /// </summary>
    private static bool IsValuePositive(object value)
    {
        return (double)value >= 0;
    }

    /// <summary>
    /// Without a child, MinWidth and MinHeight alone give the result; with one, they are replaced.
    /// Example: BorderThickness 2 and Padding 4 on all sides add 2 + 8 = 10 per axis, so a 100x50
    /// constraint gives the child 90x40, and a child wanting 30x20 yields 40x30.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
        var childBounds = Child;
        var desiredSize = new Size(MinWidth, MinHeight);

        if (childBounds == null)
        {
            return desiredSize;
        }

        var borderThickness = BorderThickness;
        var padding = CollapseThickness(Padding);
        var borderAndPaddingThickness = new Size(borderThickness + padding.Width, borderThickness + padding.Height);

        // Clamped at zero so a constraint smaller than border plus padding never hands the child a
        // negative size.
        var innerBounds = new Size(Math.Max(0, constraint.Width - borderAndPaddingThickness.Width),
            Math.Max(0, constraint.Height - borderAndPaddingThickness.Height));
        childBounds.Measure(innerBounds);
        var childDesiredSize = childBounds.DesiredSize;

        desiredSize.Width = childDesiredSize.Width + borderAndPaddingThickness.Width;
        desiredSize.Height = childDesiredSize.Height + borderAndPaddingThickness.Height;

        return desiredSize;
    }

    /// <summary>
    /// Sums opposite sides, e.g. Left 3 and Right 5 give a width of 8.
    /// </summary>
    private static Size CollapseThickness(Thickness thickness)
    {
        return new Size(thickness.Left + thickness.Right, thickness.Top + thickness.Bottom);
    }

    protected override void OnRender(DrawingContext dc)
    {
        // Inset by half the stroke because a pen is centred on the outline; RenderSize 100x50 with
        // thickness 4 gives the rectangle (2, 2, 96, 46).
        var innerBounds = new Rect(new Point(BorderThickness / 2, BorderThickness / 2),
            new Size(Math.Max(0, RenderSize.Width - BorderThickness), Math.Max(0, RenderSize.Height - BorderThickness)));

        // The anchored shape is only drawn when the point falls outside the inset rectangle.
        if (AnchorPoint is { } valueToDraw && !innerBounds.Contains(valueToDraw))
        {
            var geometry = CreateGeometry(innerBounds, valueToDraw);
            var pen = _pen;
            if (pen == null)
            {
                // Round joins with a miter limit equal to the thickness keep sharp corners of the
                // anchored shape from spiking.
                pen = new Pen(BorderBrush, BorderThickness)
                {
                    MiterLimit = BorderThickness,
                    LineJoin = PenLineJoin.Round,
                };

                // Only a frozen pen is stored in _pen, so the cached object can be reused safely
                // across renders.
                if (pen.CanFreeze)
                {
                    pen.Freeze();
                }

                _pen = pen;
            }

            dc.DrawGeometry(Background, pen, geometry);
        }
        else
        {
            // This branch builds a new pen on every render and never touches the cache.
            var pen = new Pen(BorderBrush, BorderThickness);
            dc.DrawRoundedRectangle(Background, pen, innerBounds, CornerRadius, CornerRadius);
        }

        base.OnRender(dc);
    }

    /// <summary>
    /// t is clamped to the range 0 to 1; a = (0,0), b = (10,20), t = 0.25 gives (2.5, 5).
    /// </summary>
    private static Point Lerp(Point a, Point b, double t)
    {
        if (t >= 1)
        {
            return b;
        }

        if (t <= 0)
        {
            return a;
        }

        var x = ((1 - t) * a.X) + (t * b.X);
        var y = ((1 - t) * a.Y) + (t * b.Y);

        return new Point(x, y);
    }

    /// <summary>
    /// Returns the two points at distance offset from a on either side of line a–b. Example: a =
    /// (0,0), b = (0,10), offset 2 gives the unit vector (0,-1), so c1 = (-2,0) and c2 = (2,0).
    /// Coincident points give a zero length, and the division then yields NaN coordinates.
    /// </summary>
    private static Tuple<Point, Point> PerpendicularOffsets(Point a, Point b, double offset)
    {
        var diffX = a.X - b.X;
        var diffY = a.Y - b.Y;
        var length = Point.Subtract(a, b).Length;

        diffX /= length;
        diffY /= length;

        var c1 = new Point(
            x: a.X + (offset * diffY),
            y: a.Y - (offset * diffX));

        var c2 = new Point(
            x: a.X - (offset * diffY),
            y: a.Y + (offset * diffX));

        return new Tuple<Point, Point>(c1, c2);
    }
}
