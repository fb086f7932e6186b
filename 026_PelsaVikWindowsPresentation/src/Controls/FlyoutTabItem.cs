using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// Tab of a <see cref="FlyoutTabControl"/>; its header container is the template part
    /// PART_HeaderContainer.
    /// </summary>
    [TemplatePart(Name = "PART_HeaderContainer", Type = typeof(FrameworkElement))]
    public class FlyoutTabItem : TabItem
    {
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(FlyoutTabItem), new PropertyMetadata(true));

        /// <summary>
        /// A click on this tab does not expand the flyout.
        /// </summary>
        public static readonly DependencyProperty PreventsExpansionOnClickProperty =
            DependencyProperty.Register("PreventsExpansionOnClick", typeof(bool), typeof(FlyoutTabItem), new PropertyMetadata(false));

        static FlyoutTabItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlyoutTabItem), new FrameworkPropertyMetadata(typeof(FlyoutTabItem)));
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public bool PreventsExpansionOnClick
        {
            get => (bool)GetValue(PreventsExpansionOnClickProperty);
            set => SetValue(PreventsExpansionOnClickProperty, value);
        }

        public bool IsMouseEventWithinHeader(MouseButtonEventArgs e)
        {
            return this.GetTemplateChild<FrameworkElement>("PART_HeaderContainer") is { } header && header.IsMouseOver;
        }

        public bool IsKeyboardEventWithinHeader(KeyboardEventArgs e)
        {
            return this.GetTemplateChild<FrameworkElement>("PART_HeaderContainer") is { } header && header.IsKeyboardFocusWithin;
        }
    }
}
