using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// Covers the adorned element with a dimmed backdrop and shows <see cref="Child"/> centred on
    /// it; fades in when <see cref="AnimateTransition"/> is set.
    /// </summary>
    public class ModalAdorner : Adorner
    {
        private readonly Border _backdrop;

        public ModalAdorner(UIElement adornedElement) : base(adornedElement)
        {
            _backdrop = new Border { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)) };
            AddVisualChild(_backdrop);
            Loaded += OnLoaded;
        }

        public Control Child
        {
            get => _backdrop.Child as Control;
            set
            {
                if (value != null)
                {
                    value.HorizontalAlignment = HorizontalAlignment.Center;
                    value.VerticalAlignment = VerticalAlignment.Center;
                }
                _backdrop.Child = value;
            }
        }

        public bool AnimateTransition { get; set; }

        protected override int VisualChildrenCount => 1;

        protected override Visual GetVisualChild(int index) => _backdrop;

        protected override Size MeasureOverride(Size constraint)
        {
            _backdrop.Measure(AdornedElement.RenderSize);
            return AdornedElement.RenderSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _backdrop.Arrange(new Rect(finalSize));
            return finalSize;
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (AnimateTransition)
                BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200)));
        }
    }
}
