/*
 * ContentControl that exposes Title, TitleForeground, ShowParentTitle, ShowParentIcon and IsOpen
 * for its template. IsOpen binds two-way by default and raises a bubbling IsOpenChanged routed
 * event on every change. A non-blank Title coerces ShowParentTitle to false. While hidden, the
 * control detaches its first visual child and reattaches it when it becomes visible again.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PelsaVik.WindowsPresentation.Data;

namespace PelsaVik.WindowsPresentation.Controls
{
    public class WindowStage : ContentControl
    {
        public static readonly RoutedEvent IsOpenChangedEvent =
            EventManager.RegisterRoutedEvent("IsOpenChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WindowStage));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register("IsOpen", typeof(bool), typeof(WindowStage),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, IsOpenedChanged));

        public static readonly DependencyProperty TitleForegroundProperty =
            DependencyProperty.Register("TitleForeground", typeof(Brush), typeof(WindowStage), new PropertyMetadata(Brushes.Black));

        public static readonly DependencyProperty ShowParentTitleProperty =
            DependencyProperty.Register("ShowParentTitle", typeof(bool), typeof(WindowStage), new PropertyMetadata(true, OnShowTitleChanged, CoerceShowTitle));

        public static readonly DependencyProperty ShowParentIconProperty =
            DependencyProperty.Register("ShowParentIcon", typeof(bool), typeof(WindowStage), new PropertyMetadata(true));

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register("Title", typeof(string), typeof(WindowStage), new PropertyMetadata(null, OnTitleChanged));

        /// <summary>
        /// Holds the visual child detached while the control is hidden, so it can be added back.
        /// </summary>
        private Visual _visual;

        static WindowStage()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(WindowStage),
                new FrameworkPropertyMetadata(typeof(WindowStage)));
        }

        public WindowStage() : base()
        {
            IsVisibleChanged += OnVisibilityChanged;
        }

        /// <summary>
        /// On hide, the first visual child is remembered and removed, and nothing happens if there
        /// is none. On show, the remembered child is added back.
        /// </summary>
        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                if (_visual != null) AddVisualChild(_visual);
                return;
            }

            if (VisualChildrenCount < 1) return;

            _visual = GetVisualChild(0);
            RemoveVisualChild(_visual);
        }

        #region Properties

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        public bool ShowParentIcon
        {
            get { return (bool)GetValue(ShowParentIconProperty); }
            set { SetValue(ShowParentIconProperty, value); }
        }

        public bool ShowParentTitle
        {
            get { return (bool)GetValue(ShowParentTitleProperty); }
            set { SetValue(ShowParentTitleProperty, value); }
        }

        public Brush TitleForeground
        {
            get { return (Brush)GetValue(TitleForegroundProperty); }
            set { SetValue(TitleForegroundProperty, value); }
        }

        #endregion

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set => SetValue(IsOpenProperty, value);
        }

        internal PropertyChangeNotifier IsOpenPropertyChangeNotifier { get; set; }

        /// <summary>
        /// With Title "Settings", ShowParentTitle reads false even if set to true. With a null or
        /// blank Title, the set value passes through.
        /// </summary>
        private static object CoerceShowTitle(DependencyObject d, object basevalue)
        {
            var windowStage = (WindowStage) d;
            if (!string.IsNullOrWhiteSpace(windowStage.Title)) return false;
            return basevalue;
        }

        private static void OnShowTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Re-runs coercion, so clearing Title restores the ShowParentTitle value that was set.
        /// </summary>
        private static void OnTitleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var windowStage = (WindowStage) d;
            windowStage.CoerceValue(ShowParentTitleProperty);
        }

        public event RoutedEventHandler IsOpenChanged
        {
            add => AddHandler(IsOpenChangedEvent, value);
            remove => RemoveHandler(IsOpenChangedEvent, value);
        }

        /// <summary>
        /// The args carry neither the old nor the new value, so handlers must read IsOpen
        /// themselves.
        /// </summary>
        private static void IsOpenedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WindowStage) d).RaiseEvent(new RoutedEventArgs(IsOpenChangedEvent));
        }
    }
}
