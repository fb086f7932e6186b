/*
 * An adorner that draws an outline around a rectangle and places four corner Thumbs and a centre
 * drag Thumb over it so the rectangle can be moved or resized. Each DragDelta goes through
 * UpdateBounds, which turns the delta into a new Bounds clamped to an optional constraint canvas
 * and a minimum size, with optional grid snapping for moves, and then raises PositionUpdated.
 * ArrangeOverride and OnRender position the handles and outline from Bounds. All handle, stroke
 * and inflation sizes are divided by ZoomScale so they keep one on-screen size, and per-axis snap
 * flags carry over between moves so snap callbacks report changes of state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace PelsaVik.Desktop.Common.Controls
{
    /// <summary>
    /// This class is an adorner providing rectangle resize and move functionality 
    /// </summary>
    public class OverlayMoveAdorner : Adorner
    {
        /// <summary>
        /// Corner handles combine one vertical and one horizontal flag; Drag alone means a move.
        /// UpdateBounds tests Left before Right and Top before Bottom.
        /// </summary>
        [Flags]
        private enum TransformMode
        {
            Unknown = 0x0,
            Drag = 0x1,
            Top = 0x2,
            Bottom = 0x4,
            Left = 0x8,
            Right = 0x10,
        }

        /// <summary>
        /// Written by every drag handler and by the adorned element's SizeChanged; AffectsArrange
        /// re-lays out the thumbs whenever it changes.
        /// </summary>
        public static readonly DependencyProperty BoundsProperty = DependencyProperty.Register(
            nameof(Bounds), typeof(Rect), typeof(OverlayMoveAdorner),
            new FrameworkPropertyMetadata(
                default(Rect),
                FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsArrange
            ));

        /// <summary>
        /// True draws a solid outline, false a dashed one.
        /// </summary>
        public static readonly DependencyProperty AdornedElementHasFocusProperty = DependencyProperty.Register(
            nameof(AdornedElementHasFocus), typeof(bool), typeof(OverlayMoveAdorner),
            new FrameworkPropertyMetadata(
                false,
                FrameworkPropertyMetadataOptions.AffectsRender
            ));

        /// <summary>
        /// Smallest width or height a resize may produce, and also the unscaled amount by which
        /// Bounds is inflated for the outline and thumbs.
        /// </summary>
        private const double MinOverlaySize = 10;
        /// <summary>
        /// Zoom values closer to zero than this make scaled sizes 0 instead of dividing; it is also
        /// the tolerance for treating the zoom as exactly 1.
        /// </summary>
        private const double MinZoomScale = 0.000001d;
        private double _zoomScale = 1;
        /// <summary>
        /// Remembers whether the last move left this axis snapped, so RaiseSnapToGridEvent can tell
        /// a new snap or release from a repeat.
        /// </summary>
        private bool _xAxisIsSnapped;
        private bool _yAxisIsSnapped;

        private readonly Thumb _bottomLeft;
        private readonly Thumb _bottomRight;
        private readonly Thumb _drag;
        private readonly Thumb _topLeft;
        private readonly Thumb _topRight;
        private readonly VisualCollection _visualChildren;
        private readonly Canvas _constraintCanvas;
        /// <summary>
        /// Queried on every move; a null result turns snapping off for that move.
        /// </summary>
        private readonly Func<SnapToGridAttributes> _getSnapToGridAttributes;
        /// <summary>
        /// Called with no null check; it is only reached when the attributes getter reports
        /// snapping as enabled, and the shorter constructors pair a null callback with a getter
        /// that always returns null.
        /// </summary>
        private readonly Action<SnapToGridStateChangedEventArgs> _invokeSnapToGridStateChanged;
        private SolidColorBrush _adornerDashedLineColor;

        public event EventHandler<SizedEventArgs> PositionUpdated;
        public event EventHandler<SizedEventArgs> ResizeCompleted;

        /// <summary>
        /// Read on every corner drag: when false, corner drags move the rectangle instead of
        /// resizing it. The cursor shapes are fixed at construction.
        /// </summary>
        public bool AllowResize { get; set; } = true;

        /// <summary>
        /// Zoom 1, resizing allowed and no grid snapping.
        /// </summary>
        public OverlayMoveAdorner(UIElement adornedElement, Canvas constraintCanvas = null)
            : this(adornedElement, constraintCanvas, 1, true)
        { }

        public OverlayMoveAdorner(UIElement adornedElement, Canvas constraintCanvas, double zoomScale, bool allowResize)
            : this(adornedElement, constraintCanvas, zoomScale, allowResize, () => null, null)
        { }

        /// <summary>
        /// Uses a black outline brush.
        /// </summary>
        public OverlayMoveAdorner(UIElement adornedElement,  Canvas constraintCanvas, double zoomScale,
            bool allowResize, Func<SnapToGridAttributes> getSnapToGridAttributes,
            Action<SnapToGridStateChangedEventArgs> invokeSnapToGridStateChanged)
            : this(adornedElement, constraintCanvas, zoomScale, allowResize, getSnapToGridAttributes,
                invokeSnapToGridStateChanged, new SolidColorBrush(Colors.Black))
        { }

        public OverlayMoveAdorner(UIElement adornedElement,  Canvas constraintCanvas,
            double zoomScale, bool allowResize,
            Func<SnapToGridAttributes> getSnapToGridAttributes,
            Action<SnapToGridStateChangedEventArgs>  invokeSnapToGridStateChanged,
            SolidColorBrush adornerDashedLineColor)
            : base(adornedElement)
        {
            _constraintCanvas = constraintCanvas;
            _getSnapToGridAttributes = getSnapToGridAttributes;
            _invokeSnapToGridStateChanged = invokeSnapToGridStateChanged;
            _zoomScale = zoomScale;
            AllowResize = allowResize;
            _adornerDashedLineColor = adornerDashedLineColor;

            if(adornedElement is FrameworkElement adornedElementAsFrameworkElement)
            {
                // Keeps Bounds in step with the element's Width and Height properties, not its
                // ActualWidth or ActualHeight.
                adornedElementAsFrameworkElement.SizeChanged += AdornedElementSizeChanged;
            }

            _visualChildren = new VisualCollection(this);
            // FindResource throws if either style key is absent from the application's resources.
            var thumbStyleHandle = Application.Current.FindResource("ResizeHandle") as Style;
            var thumbStyleCenter = Application.Current.FindResource("DragHandle") as Style;

            // Added to the visual collection first, so the corner thumbs added afterwards render
            // above it.
            BuildAdornerDragHandle(ref _drag, Cursors.SizeAll, thumbStyleCenter);
            _drag.DragDelta += HandleCenter;

            // Both branches create all four corners; only the cursor differs, signalling resize or
            // move.
            if (allowResize)
            {
                BuildAdornerCorner(ref _topLeft, Cursors.SizeNWSE, thumbStyleHandle);
                BuildAdornerCorner(ref _topRight, Cursors.SizeNESW, thumbStyleHandle);
                BuildAdornerCorner(ref _bottomLeft, Cursors.SizeNESW, thumbStyleHandle);
                BuildAdornerCorner(ref _bottomRight, Cursors.SizeNWSE, thumbStyleHandle);
            }
            else
            {
                BuildAdornerCorner(ref _topLeft, Cursors.SizeAll, thumbStyleHandle);
                BuildAdornerCorner(ref _topRight, Cursors.SizeAll, thumbStyleHandle);
                BuildAdornerCorner(ref _bottomLeft, Cursors.SizeAll, thumbStyleHandle);
                BuildAdornerCorner(ref _bottomRight, Cursors.SizeAll, thumbStyleHandle);
            }

            _bottomLeft.DragDelta += HandleBottomLeft;
            _bottomRight.DragDelta += HandleBottomRight;
            _topLeft.DragDelta += HandleTopLeft;
            _topRight.DragDelta += HandleTopRight;
            // Only the corner thumbs raise ResizeCompleted; finishing a centre drag raises
            // nothing.
            _bottomLeft.DragCompleted += OnDragCompleted;
            _bottomRight.DragCompleted += OnDragCompleted;
            _topLeft.DragCompleted += OnDragCompleted;
            _topRight.DragCompleted += OnDragCompleted;

            SnapsToDevicePixels = true;
        }

        private void OnDragCompleted(object sender, DragCompletedEventArgs dragCompletedEventArgs)
        {
            ResizeCompleted?.Invoke(this,  new SizedEventArgs(Bounds));
        }

        /// <summary>
        /// Keeps the current position and takes the element's new declared size.
        /// </summary>
        private void AdornedElementSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if(AdornedElement is FrameworkElement fe)
            {
                Bounds = new Rect(Bounds.X, Bounds.Y, fe.Width, fe.Height);
                OnPositionUpdated();
            }
        }

        public bool AdornedElementHasFocus
        {
            get => (bool)GetValue(AdornedElementHasFocusProperty);
            set => SetValue(AdornedElementHasFocusProperty, value);
        }

        public Rect Bounds
        {
            get => (Rect)GetValue(BoundsProperty);
            set => SetValue(BoundsProperty, value);
        }

        /// <summary>
        /// Setting the zoom resizes the existing thumbs at once; the constructor sets the field
        /// directly because the thumbs are built afterwards with the scaled size.
        /// </summary>
        public double ZoomScale
        {
            get => _zoomScale;
            set
            {
                _zoomScale = value;
                RefreshAdorner();
            }
        }

        /// <summary>
        /// At zoom 2 the corner thumbs become 7.5 units square with 0.5-unit borders, which appear
        /// as 15 and 1 screen units; the drag thumb's border is widened to a full ThumbSize.
        /// </summary>
        private void RefreshAdorner()
        {
            _bottomLeft.Width = ThumbSize;
            _bottomLeft.Height = ThumbSize;
            _bottomLeft.BorderThickness = new Thickness(ApplyZoomScale(1));

            _topLeft.Width = ThumbSize;
            _topLeft.Height = ThumbSize;
            _topLeft.BorderThickness = new Thickness(ApplyZoomScale(1));

            _bottomRight.Width = ThumbSize;
            _bottomRight.Height = ThumbSize;
            _bottomRight.BorderThickness = new Thickness(ApplyZoomScale(1));

            _topRight.Width = ThumbSize;
            _topRight.Height = ThumbSize;
            _topRight.BorderThickness = new Thickness(ApplyZoomScale(1));

            _drag.BorderThickness = new Thickness(ThumbSize);
            InvalidateVisual();
        }

        protected override int VisualChildrenCount => _visualChildren.Count;

        /// <summary>
        /// Moves without resizing; the sender check ignores events raised by anything but a Thumb.
        /// </summary>
        private void HandleCenter(object sender, DragDeltaEventArgs args)
        {
            if (!(sender is Thumb))
            {
                return;
            }
            if (AdornedElement is FrameworkElement)
            {
                Bounds = UpdateBounds(Bounds, args, TransformMode.Drag);
                OnPositionUpdated();
            }
        }

        /// <summary>
        /// Corner handlers share one pattern: resize on the two edges at that corner, or fall back
        /// to a plain move when AllowResize is false.
        /// </summary>
        private void HandleBottomRight(object sender, DragDeltaEventArgs args)
        {
            if (!(sender is Thumb))
            {
                return;
            }

            if (AdornedElement is FrameworkElement)
            {
                Bounds = UpdateBounds(Bounds, args, AllowResize ? TransformMode.Bottom | TransformMode.Right : TransformMode.Drag);
                OnPositionUpdated();
            }
        }

        private void HandleBottomLeft(object sender, DragDeltaEventArgs args)
        {
            if (!(sender is Thumb))
            {
                return;
            }

            if (AdornedElement is FrameworkElement)
            {
                Bounds = UpdateBounds(Bounds, args, AllowResize ? TransformMode.Bottom | TransformMode.Left : TransformMode.Drag);
                OnPositionUpdated();
            }
        }

        private void HandleTopRight(object sender, DragDeltaEventArgs args)
        {
            if (!(sender is Thumb))
            {
                return;
            }

            if (AdornedElement is FrameworkElement)
            {
                Bounds = UpdateBounds(Bounds, args, AllowResize ? TransformMode.Top | TransformMode.Right : TransformMode.Drag);
                OnPositionUpdated();
            }
        }

        private void HandleTopLeft(object sender, DragDeltaEventArgs args)
        {
            if (!(sender is Thumb))
            {
                return;
            }
            if (AdornedElement is FrameworkElement)
            {
                Bounds = UpdateBounds(Bounds, args, AllowResize ? TransformMode.Top | TransformMode.Left : TransformMode.Drag);
                OnPositionUpdated();
            }
        }

        /// <summary>
        /// Without a constraint canvas, the limits stay effectively unbounded and the margins zero.
        /// </summary>
        private Rect UpdateBounds(Rect prior, DragDeltaEventArgs dragDeltaEventArgs, TransformMode transformMode)
        {
            var horizontalDelta = dragDeltaEventArgs.HorizontalChange;
            var verticalDelta = dragDeltaEventArgs.VerticalChange;

            var constraintWidth = double.MaxValue;
            var constraintHeight = double.MaxValue;
            double canvasLeftMargin = 0;
            double canvasRightMargin = 0;
            double canvasTopMargin = 0;
            double canvasBottomMargin = 0;

            if (_constraintCanvas != null)
            {
                canvasLeftMargin = _constraintCanvas.Margin.Left;
                canvasRightMargin = _constraintCanvas.Margin.Right;
                canvasTopMargin = _constraintCanvas.Margin.Top;
                canvasBottomMargin = _constraintCanvas.Margin.Bottom;

                // The constraint area includes the canvas margins, e.g. ActualWidth 200 with 10 on
                // each side gives 220.
                constraintWidth = _constraintCanvas.ActualWidth + canvasLeftMargin + canvasRightMargin;
                constraintHeight = _constraintCanvas.ActualHeight + canvasTopMargin + canvasBottomMargin;
            }

            var left = prior.X;
            var top = prior.Y;
            var height = prior.Height;
            var width = prior.Width;

            if (transformMode.HasFlag(TransformMode.Drag))
            {
                // Math.Min is applied last, so the far-edge limit wins. Example: left 190, width
                // 40, delta 5, limit 220 gives min(195, 180) = 180. Without a canvas the lower
                // bound is int.MinValue rather than 0.
                left = Math.Min(Math.Max(left + horizontalDelta, _constraintCanvas != null ? 0 : int.MinValue), constraintWidth - width);
                top = Math.Min(Math.Max(top + verticalDelta, _constraintCanvas != null ? 0 : int.MinValue), constraintHeight - height);

                // Snapping runs after clamping, and the snapped position is not clamped again.
                var snapToGridAttributes = _getSnapToGridAttributes();
                if (snapToGridAttributes?.IsSnapToGridEnabled == true)
                {
                    var p = SnapToGrid(left, top, width, height);
                    left = p.X;
                    top = p.Y;
                }
            }
            else
            {
                // The minimum-size check comes before the margin check. Example: width 50 and
                // delta 45 would leave 5, so delta becomes 40, giving left + 40 and width 10.
                if (transformMode.HasFlag(TransformMode.Left))
                {
                    if (width - horizontalDelta < MinOverlaySize)
                        horizontalDelta = width - MinOverlaySize;
                    if (left + horizontalDelta < canvasLeftMargin)
                        horizontalDelta = canvasLeftMargin - left;

                    left += horizontalDelta;
                    width -= horizontalDelta;
                }
                else if (transformMode.HasFlag(TransformMode.Right))
                {
                    if (width + horizontalDelta < MinOverlaySize)
                        horizontalDelta = MinOverlaySize - width;
                    if (left + width + horizontalDelta + canvasRightMargin > constraintWidth)
                        horizontalDelta = constraintWidth - left - width - canvasRightMargin;

                    // If the capped change would leave no width, the width is kept and left is
                    // moved to constraintWidth - width instead.
                    var newWidth = width + horizontalDelta;
                    if (newWidth <= 0)
                    {
                        left = constraintWidth - width;
                    }
                    else
                    {
                        width = newWidth;
                    }
                }

                // Same rules as the horizontal edges, applied to the top edge with
                // canvasTopMargin.
                if (transformMode.HasFlag(TransformMode.Top))
                {
                    if (height - verticalDelta < MinOverlaySize)
                        verticalDelta = height - MinOverlaySize;
                    if (top + verticalDelta < canvasTopMargin)
                        verticalDelta = canvasTopMargin - top;

                    top += verticalDelta;
                    height -= verticalDelta;
                }
                else if (transformMode.HasFlag(TransformMode.Bottom))
                {
                    if (height + verticalDelta < MinOverlaySize)
                        verticalDelta = MinOverlaySize - height;
                    if (top + height + verticalDelta + canvasBottomMargin > constraintHeight)
                        verticalDelta = constraintHeight - top - height - canvasBottomMargin;

                    // If no height would remain, the height is kept and top is moved to
                    // constraintHeight - height.
                    var newHeight = height + verticalDelta;
                    if (newHeight <= 0)
                    {
                        top = constraintHeight - height;
                    }
                    else
                    {
                        height = newHeight;
                    }
                }
            }

            var position = new Point(left, top);
            var size = new Size(width, height);
            return new Rect(position, size);
        }

        /// <summary>
        /// Each corner slot is the size of the inflated bounds, shifted by half that size so its
        /// centre lands on a corner; the fixed-size thumb centres itself in the slot. Example:
        /// Bounds (100,100,50,30) at zoom 1 inflate to (90,90,70,50), and the top-left slot
        /// (55,65,70,50) has its centre at (90,90).
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (!(AdornedElement is FrameworkElement))
            {
                return finalSize;
            }

            var bounds = Bounds;
            bounds = Rect.Inflate(bounds, BoundsInflateSize, BoundsInflateSize);
            var width = bounds.Width;
            var height = bounds.Height;

            var wdif = width / 2;
            var hdif = height / 2;

            var bounds_tl = new Rect(bounds.X - wdif, bounds.Y - hdif, width, height);
            var bounds_tr = new Rect(bounds.X + wdif, bounds.Y - hdif, width, height);
            var bounds_bl = new Rect(bounds.X - wdif, bounds.Y + hdif, width, height);
            var bounds_br = new Rect(bounds.X + wdif, bounds.Y + hdif, width, height);
            var bounds_center = bounds;

            _topLeft.Arrange(bounds_tl);
            _topRight.Arrange(bounds_tr);
            _bottomLeft.Arrange(bounds_bl);
            _bottomRight.Arrange(bounds_br);

            // The drag thumb spans the inflated bounds grown by a further 5 units scaled by zoom,
            // so at zoom 1 it reaches 15 units beyond Bounds on every side.
            bounds_center = Rect.Inflate(bounds_center, CenterInflateSize, CenterInflateSize);
            _drag.Arrange(bounds_center);

            return finalSize;
        }

        /// <summary>
        /// Dividing by the zoom keeps screen size constant: at zoom 0.5 a thumb is 30 units, which
        /// renders as 15.
        /// </summary>
        private double ThumbSize => ApplyZoomScale(15);

        private double PenSize => ApplyZoomScale(1);

        private double BoundsInflateSize => ApplyZoomScale(MinOverlaySize);

        private double CenterInflateSize => ApplyZoomScale(5);
        private double HalfStepSize => ApplyZoomScale(0.5);

        /// <summary>
        /// The outer Abs keeps sizes positive for a negative zoom, e.g. 15 at zoom -3 gives 5.
        /// </summary>
        private double ApplyZoomScale(double size)
        {
            return Math.Abs(Math.Abs(ZoomScale) < MinZoomScale ? 0 : size / ZoomScale);
        }

        /// <summary>
        /// The stroke is 1 screen unit wide; the dash array is in multiples of the pen width,
        /// giving 4-unit dashes and gaps.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            var pen = new Pen(_adornerDashedLineColor, PenSize);

            if (!AdornedElementHasFocus)
                pen.DashStyle = new DashStyle(new double[] { 4, 4 }, 0);

            Rect rect;
            // At zoom 1 the rectangle is rounded to whole units and shifted by half a unit so a
            // 1-unit line covers exact pixels; at other zooms only the scaled half-step shift is
            // applied.
            if (Math.Abs(ZoomScale - 1) < MinZoomScale)
            {
                rect = HalfStep(Round(Rect.Inflate(Bounds, BoundsInflateSize, BoundsInflateSize)));
            }
            else
            {
                rect = HalfStep(Rect.Inflate(Bounds, BoundsInflateSize, BoundsInflateSize));
            }

            drawingContext.DrawRectangle(null, pen, rect);

            base.OnRender(drawingContext);
        }

        /// <summary>
        /// Rounds left, top, width and height separately, so the right edge is not rounded
        /// independently.
        /// </summary>
        private static Rect Round(Rect rect)
        {
            return new Rect(Math.Round(rect.Left), Math.Round(rect.Top), Math.Round(rect.Width), Math.Round(rect.Height));
        }

        private Rect HalfStep(Rect rect)
        {
            return Rect.Offset(rect, HalfStepSize, HalfStepSize);
        }

        protected override Visual GetVisualChild(int index)
        {
            return _visualChildren[index];
        }

        /// <summary>
        /// Creates a corner handle
        /// </summary>
        /// <param name="cornerThumb">Corner handle</param>
        /// <param name="customizedCursor">Cursor Shape</param>
        /// <param name="style">Thumb style</param>
        private void BuildAdornerCorner(ref Thumb cornerThumb, Cursor customizedCursor, Style style)
        {
            // Returns early if the thumb already exists. Passing the readonly field by ref is
            // allowed because it is only called from the constructor.
            if (cornerThumb != null)
            {
                return;
            }

            cornerThumb = new Thumb { Cursor = customizedCursor, Height = ThumbSize, Width = ThumbSize, Style = style };
            _visualChildren.Add(cornerThumb);
        }

        private void BuildAdornerDragHandle(ref Thumb thumb, Cursor customizedCursor, Style style)
        {
            if (thumb != null)
            {
                return;
            }

            // Has no fixed size and stretches to whatever rectangle ArrangeOverride gives it.
            thumb = new Thumb
            {
                Cursor = customizedCursor,
                Style = style,
                VerticalAlignment = VerticalAlignment.Stretch,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Background = null,
                BorderThickness = new Thickness(ThumbSize),
                BorderBrush = Brushes.Transparent,
            };
            _visualChildren.Add(thumb);
        }

        /// <summary>
        /// Discards the transform the adorner layer supplies, so Bounds is read in the adorner
        /// layer's own coordinates rather than relative to the adorned element.
        /// </summary>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {

            return new MatrixTransform(Matrix.Identity);
        }

        /// <summary>
        /// Raised after every Bounds change made by a drag or by a size change of the adorned
        /// element.
        /// </summary>
        protected virtual void OnPositionUpdated()
        {
            PositionUpdated?.Invoke(this, new SizedEventArgs(Bounds));
        }

        /// <summary>
        /// Picks which edge or centre of the rectangle must align with the grid, works out the
        /// shift for that point and applies it to the left and top. Left and Top alignment, or any
        /// unlisted value, use x and y directly. The attributes are fetched again and assumed
        /// non-null because UpdateBounds has just checked them.
        /// </summary>
        private Point SnapToGrid(double x, double y, double w, double h)
        {
            var snapToGridAttributes = _getSnapToGridAttributes();

            var p = new Point(x, y);
            var snapX = x;
            var snapY = y;
            switch (snapToGridAttributes.HorizontalSnapPosition)
            {
                case HorizontalSnapPosition.Center:
                    snapX = x + (w / 2);
                    break;
                case HorizontalSnapPosition.Right:
                    snapX = x + w;
                    break;
            }

            switch (snapToGridAttributes.VerticalSnapPosition)
            {
                case VerticalSnapPosition.Bottom:
                    snapY = y + h;
                    break;
                case VerticalSnapPosition.Center:
                    snapY = y + (h / 2);
                    break;
            }

            var newX = SnapToAxis(x, snapToGridAttributes.GridCenter.X, snapToGridAttributes.GridSize.X, snapX,
                snapToGridAttributes.SnapTolerance.X);
            var newY = SnapToAxis(y, snapToGridAttributes.GridCenter.Y, snapToGridAttributes.GridSize.Y, snapY,
                snapToGridAttributes.SnapTolerance.Y);

            if (snapToGridAttributes.SnapOnlyToGridIntersections)
            {
                // In intersection-only mode the snap is kept only when both axes moved; a
                // single-axis snap is discarded and the position stays unsnapped.
                if (!IsEqual(x, newX) && !IsEqual(y, newY))
                {
                    p.X = newX;
                    p.Y = newY;
                    var s = new SnapToGridStateChangedEventArgs(SnapToGridAxis.Both, SnapToGridAxis.Both);
                    _invokeSnapToGridStateChanged(s);
                }
            }
            else
            {
                p.X = newX;
                p.Y = newY;
            }

            RaiseSnapToGridEvent(x, y, p.X, p.Y);
            return p;
        }

        /// <summary>
        /// Reports only transitions: an axis that moves now but was not snapped has just snapped,
        /// and one that stays put but was snapped has been released. The first argument names the
        /// axes whose state changed, the second the axes snapped now. Example: neither was snapped
        /// and only x moves, so both arguments are XAxis and _xAxisIsSnapped becomes true; on a
        /// later move that leaves x alone, XAxis and None are sent and the flag clears.
        /// </summary>
        private void RaiseSnapToGridEvent(double x, double y, double newX, double newY)
        {
            var xIsChanged = !IsEqual(x, newX);
            var yIsChanged = !IsEqual(y, newY);
            var isxSnapOff = !xIsChanged && _xAxisIsSnapped;
            var isySnapOff = !yIsChanged && _yAxisIsSnapped;

            if ((xIsChanged && !_xAxisIsSnapped) || (yIsChanged && !_yAxisIsSnapped) ||
                (isxSnapOff && _xAxisIsSnapped) || (isySnapOff && _yAxisIsSnapped))
            {
                var snapToChangedAxis = SnapToGridAxis.XAxis;
                if (((xIsChanged && !_xAxisIsSnapped) || (isxSnapOff && _xAxisIsSnapped)) &&
                    ((yIsChanged && !_yAxisIsSnapped) || (isySnapOff && _yAxisIsSnapped)))
                {
                    snapToChangedAxis = SnapToGridAxis.Both;
                }
                else
                {
                    // Reached when only one axis changed state; the outer condition guarantees at
                    // least one did, so if it was not y, the XAxis default stands.
                    if ((yIsChanged && !_yAxisIsSnapped) || isySnapOff)
                    {
                        snapToChangedAxis = SnapToGridAxis.YAxis;
                    }
                }

                var snapToGridAxis = SnapToGridAxis.None;
                if (xIsChanged && yIsChanged)
                {
                    snapToGridAxis = SnapToGridAxis.Both;
                }
                else
                {
                    if (xIsChanged)
                    {
                        snapToGridAxis = SnapToGridAxis.XAxis;
                    }
                    else
                    {
                        if (yIsChanged)
                        {
                            snapToGridAxis = SnapToGridAxis.YAxis;
                        }
                    }
                }

                _invokeSnapToGridStateChanged(new SnapToGridStateChangedEventArgs(snapToChangedAxis, snapToGridAxis));

                if (xIsChanged)
                {
                    _xAxisIsSnapped = true;
                }
                else
                {
                    if (isxSnapOff)
                    {
                        _xAxisIsSnapped = false;
                    }
                }

                if (yIsChanged)
                {
                    _yAxisIsSnapped = true;
                }
                else
                {
                    if (isySnapOff)
                    {
                        _yAxisIsSnapped = false;
                    }
                }
            }
        }

        /// <summary>
        /// Coordinates within 1e-5 of each other count as unchanged.
        /// </summary>
        private bool IsEqual(double d1, double d2)
        {
            return Math.Abs(d1 - d2) < 1e-5;
        }

        /// <summary>
        /// Reduces the snap point and grid centre modulo the grid size, takes the adjacent grid
        /// line on the snap point's side, and moves the coordinate by whichever offset falls within
        /// tolerance. Example: grid 20, centre 0, snap point 58, tolerance 3 gives remainder 18 and
        /// neighbour 20, a distance of 2, so 58 becomes 60. A grid size of 0 makes the remainders
        /// NaN, every test fails, and the coordinate returns unchanged.
        /// </summary>
        private static double SnapToAxis(double coordinate, double gridCenter, double gridSize, double snapPosition, double tolerance)
        {
            var newCoordinate = coordinate;
            var snapPos = snapPosition % gridSize;
            var center = gridCenter % gridSize;
            var position2 = snapPos < center ? center - gridSize : center + gridSize;

            var d2 = Math.Abs(center - snapPos);
            var d1 = Math.Abs(position2 - snapPos);

            if (d2 < tolerance)
            {
                newCoordinate = coordinate - snapPos + center;
            }

            // Checked second, so when both distances are within tolerance the neighbouring line
            // wins.
            if (d1 < tolerance)
            {
                newCoordinate = coordinate - snapPos + position2;
            }

            return newCoordinate;
        }
    }
}
