using System.Windows;
using System.Windows.Media;

namespace PelsaVik.Desktop.Common.Controls;

public partial class Callout
{
    /// <summary>
    /// The child sits inside the border and padding, as MeasureOverride sized it.
    /// </summary>
    protected override Size ArrangeOverride(Size arrangeSize)
    {
        var child = Child;
        if (child != null)
        {
            var padding = Padding;
            var inset = BorderThickness / 2;
            var left = inset + padding.Left;
            var top = inset + padding.Top;
            var width = Math.Max(0, arrangeSize.Width - BorderThickness - padding.Left - padding.Right);
            var height = Math.Max(0, arrangeSize.Height - BorderThickness - padding.Top - padding.Bottom);
            child.Arrange(new Rect(left, top, width, height));
        }

        return arrangeSize;
    }

    /// <summary>
    /// The rounded box joined with a pointer whose tip is the anchor and whose base, a third of
    /// the box's smaller side wide, crosses the box's centre at right angles to the pointer.
    /// </summary>
    private Geometry CreateGeometry(Rect innerBounds, Point anchor)
    {
        var box = new RectangleGeometry(innerBounds, CornerRadius, CornerRadius);
        var center = new Point(innerBounds.Left + innerBounds.Width / 2, innerBounds.Top + innerBounds.Height / 2);
        var baseHalfWidth = Math.Min(innerBounds.Width, innerBounds.Height) / 6;
        var (side1, side2) = PerpendicularOffsets(center, anchor, baseHalfWidth);

        var pointer = new StreamGeometry();
        using (var context = pointer.Open())
        {
            context.BeginFigure(side1, true, true);
            context.LineTo(anchor, true, true);
            context.LineTo(side2, true, true);
        }

        var geometry = new CombinedGeometry(GeometryCombineMode.Union, box, pointer);
        if (geometry.CanFreeze)
        {
            geometry.Freeze();
        }

        return geometry;
    }
}
