namespace PelsaVik.Desktop.Common.Models
{
    /// <summary>
    /// Where an element sits on a canvas: its left/top corner, size and z-order. The default value
    /// is empty (no position yet).
    /// </summary>
    public readonly struct PositionModel
    {
        private readonly bool _isSet;

        public PositionModel(double x, double y, double width, double height, int order)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            Order = order;
            _isSet = true;
        }

        public PositionModel(PositionModel position, int order)
            : this(position.X, position.Y, position.Width, position.Height, order)
        {
        }

        public double X { get; }

        public double Y { get; }

        public double Left => X;

        public double Top => Y;

        public double Width { get; }

        public double Height { get; }

        public int Order { get; }

        public bool IsEmpty => !_isSet;

        /// <summary>
        /// Whether the point lies within the rectangle, edges included.
        /// </summary>
        public bool Contains(double x, double y)
        {
            return x >= X && x <= X + Width && y >= Y && y <= Y + Height;
        }

        /// <summary>
        /// The same size and order, moved by the given offsets.
        /// </summary>
        public PositionModel Move(double deltaX, double deltaY)
        {
            return new PositionModel(X + deltaX, Y + deltaY, Width, Height, Order);
        }
    }
}
