using System.Windows;

namespace PelsaVik.Desktop.Common.Controls;

public enum VerticalSnapPosition
{
    Top,
    Center,
    Bottom
}

public enum HorizontalSnapPosition
{
    Left,
    Center,
    Right
}

[Flags]
public enum SnapToGridAxis
{
    None = 0,
    XAxis = 1,
    YAxis = 2,
    Both = XAxis | YAxis
}

/// <summary>
/// Carries the bounds an element was moved or resized to.
/// </summary>
public class SizedEventArgs : EventArgs
{
    public SizedEventArgs(Rect bounds)
    {
        Bounds = bounds;
    }

    public Rect Bounds { get; }
}
