using System.Windows;
using System.Windows.Controls.Primitives;

namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// An item of a <see cref="RadialList"/>; clicking it makes its data the list's selected item.
    /// </summary>
    public class RadialListItem : ButtonBase
    {
        static RadialListItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadialListItem), new FrameworkPropertyMetadata(typeof(RadialListItem)));
        }

        protected override void OnClick()
        {
            base.OnClick();
            TreeHelper.TryFindParent<RadialList>(this)?.SetSelectedItem(DataContext);
        }
    }
}
