using System.Windows.Controls.Primitives;

namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// Drop-down popup of a <see cref="SplitPopup"/>.
    /// </summary>
    public class LocationAwarePopup : Popup
    {
    }
}
