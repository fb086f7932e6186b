/*
 * TabItem with an IsExpanded flag that, together with IsSelected, picks one of three Layout visual
 * states. The state is set again when IsExpanded changes, on selection and unselection, and when
 * the template is applied. Collapsed wins whatever the selection is. IsMouseEventWithinHeader
 * reports whether the pointer is over the template's header container.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelsaVik.WindowsPresentation.Controls
{
    [TemplatePart(Name = "PART_HeaderContainer", Type = typeof(FrameworkElement))]
    [TemplateVisualState(Name = "ExpandedSelected", GroupName = "Layout")]
    [TemplateVisualState(Name = "ExpandedUnselected", GroupName = "Layout")]
    [TemplateVisualState(Name = "Collapsed", GroupName = "Layout")]
    public class ToolbarTabItem : TabItem
    {
        public static readonly DependencyProperty IsExpandedProperty;

        static ToolbarTabItem()
        {
            // Items start expanded. The default style key makes the theme style keyed by this type
            // apply.
            IsExpandedProperty = DependencyProperty.Register("IsExpanded", typeof(bool), typeof(ToolbarTabItem), new PropertyMetadata(true, new PropertyChangedCallback(OnIsExpandedChanged)));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolbarTabItem), new FrameworkPropertyMetadata(typeof(ToolbarTabItem)));
        }

        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }

        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var target = (ToolbarTabItem)d;
            // IsExpanded false gives Collapsed even for the selected tab. True gives
            // ExpandedSelected or ExpandedUnselected by IsSelected.
            if ((bool)e.NewValue)
                VisualStateManager.GoToState(target, target.IsSelected ? "ExpandedSelected" : "ExpandedUnselected", true);
            else
                VisualStateManager.GoToState(target, "Collapsed", true);
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            base.OnSelected(e);
            VisualStateManager.GoToState(this, IsExpanded ? "ExpandedSelected" : "Collapsed", true);
        }

        protected override void OnUnselected(RoutedEventArgs e)
        {
            base.OnUnselected(e);
            VisualStateManager.GoToState(this, IsExpanded ? "ExpandedUnselected" : "Collapsed", true);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Uses no transition here, so the initial state is shown without animation when the
            // template loads.
            if (IsSelected)
                VisualStateManager.GoToState(this, IsExpanded ? "ExpandedSelected" : "Collapsed", false);
            else
                VisualStateManager.GoToState(this, IsExpanded ? "ExpandedUnselected" : "Collapsed", false);
        }

        public bool IsMouseEventWithinHeader(MouseButtonEventArgs e)
        {
            // Ignores the event args and tests only IsMouseOver on the header part. Returns false
            // if the template has no FrameworkElement with that name.
            return (Template.FindName("PART_HeaderContainer", this) is FrameworkElement headerContainer) && headerContainer.IsMouseOver;
        }
    }
}
