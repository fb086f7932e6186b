using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.WindowsPresentation.Controls
{
    public enum FlyoutDirection
    {
        Left,
        Right,
        Top,
        Bottom
    }

    /// <summary>
    /// Shows its content while expanded, flying in from <see cref="Direction"/>; raises
    /// <see cref="Collapsed"/> once it has collapsed.
    /// </summary>
    public class FlyoutContainer : ContentControl
    {
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register("IsExpanded", typeof(bool), typeof(FlyoutContainer), new PropertyMetadata(false, OnIsExpandedChanged));

        public static readonly DependencyProperty DirectionProperty =
            DependencyProperty.Register("Direction", typeof(FlyoutDirection), typeof(FlyoutContainer), new PropertyMetadata(FlyoutDirection.Left));

        public static readonly RoutedEvent CollapsedEvent =
            EventManager.RegisterRoutedEvent("Collapsed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FlyoutContainer));

        static FlyoutContainer()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlyoutContainer), new FrameworkPropertyMetadata(typeof(FlyoutContainer)));
            VisibilityProperty.OverrideMetadata(typeof(FlyoutContainer), new FrameworkPropertyMetadata(Visibility.Collapsed));
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public FlyoutDirection Direction
        {
            get => (FlyoutDirection)GetValue(DirectionProperty);
            set => SetValue(DirectionProperty, value);
        }

        public event RoutedEventHandler Collapsed
        {
            add => AddHandler(CollapsedEvent, value);
            remove => RemoveHandler(CollapsedEvent, value);
        }

        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var container = (FlyoutContainer)d;
            var expanded = (bool)e.NewValue;
            container.Visibility = expanded ? Visibility.Visible : Visibility.Collapsed;
            if (!expanded)
                container.RaiseEvent(new RoutedEventArgs(CollapsedEvent, container));
        }
    }
}
