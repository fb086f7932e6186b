using System.Windows.Controls;

namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// Content container of a <see cref="ToolbarTabControl"/> that expands in place.
    /// </summary>
    public class ExpandingContainer : ContentControl
    {
    }
}
