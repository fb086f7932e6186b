using System.Windows.Media;

namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// A palette colour with its display name and its place in the palette. Two instances with the
    /// same name, colour and index are equal.
    /// </summary>
    public class NamedColor
    {
        public NamedColor(string name, Color color, int index)
        {
            Name = name;
            Color = color;
            Index = index;
        }

        public string Name { get; }

        public Color Color { get; }

        public int Index { get; }

        public override bool Equals(object obj)
        {
            return obj is NamedColor other && other.Name == Name && other.Color == Color && other.Index == Index;
        }

        public override int GetHashCode()
        {
            return (Name?.GetHashCode() ?? 0) ^ Color.GetHashCode() ^ Index;
        }

        public override string ToString() => Name;
    }
}
