using System.Windows;
using System.Windows.Controls.Primitives;

namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// A toggle button drawn as a sliding switch.
    /// </summary>
    public class SlideToggle : ToggleButton
    {
        static SlideToggle()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SlideToggle), new FrameworkPropertyMetadata(typeof(SlideToggle)));
        }
    }
}
