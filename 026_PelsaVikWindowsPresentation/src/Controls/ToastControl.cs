/*
 * Shows its content in a templated flyout part. Setting content expands the toast, and clearing
 * content collapses it. The class-wide CloseToast command sets IsExpanded to false, and it can run
 * only while the control is expanded and enabled. The Closed event fires only when the flyout part
 * raises Collapsed. Measuring sizes the toast to FlyoutWidth and to the content's height.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelsaVik.WindowsPresentation.Controls
{
    [TemplatePart(Name = PART_Flyout, Type = typeof(FlyoutContainer))]
    public class ToastControl : ContentControl
    {
        /// <summary>
        /// Direction of the flyout.
        /// </summary>
        public static readonly DependencyProperty FlyoutDirectionProperty;
        public FlyoutDirection FlyoutDirection
        {
            get { return (FlyoutDirection)GetValue(FlyoutDirectionProperty); }
            set { SetValue(FlyoutDirectionProperty, value); }
        }

        /// <summary>
        /// Width of the flyout.
        /// </summary>
        public static readonly DependencyProperty FlyoutWidthProperty;
        public double FlyoutWidth
        {
            get { return (double)GetValue(FlyoutWidthProperty); }
            set { SetValue(FlyoutWidthProperty, value); }
        }

        /// <summary>
        /// Flyout is expanding or collapsing.
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty;
        /// <summary>
        /// Created in the static constructor and exposed as CloseToast.
        /// </summary>
        private static readonly RoutedUICommand CloseToastCommand;
        private FlyoutContainer _flyout;
        private const string PART_Flyout = "PART_Flyout";
        
        public static RoutedUICommand CloseToast => CloseToastCommand;

        /// <summary>
        /// IsExpandedProperty property changed handler.
        /// </summary>
        /// <param name="d">Control that changed its IsExpanded.</param>
        /// <param name="e">Event information.</param>
        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // IsExpanded feeds CanExecuteCloseToast, so asking for a requery lets command sources
            // refresh their enabled state.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Is flyout open or closed (disappearing, too)?
        /// </summary>
        public bool IsExpanded
        {
            get { return (bool)GetValue(IsExpandedProperty); }
            set { SetValue(IsExpandedProperty, value); }
        }


        static ToastControl()
        {
            FlyoutDirectionProperty = DependencyProperty.Register("FlyoutDirection",
                typeof(FlyoutDirection), typeof(ToastControl),
                new PropertyMetadata(FlyoutDirection.Left));

            // FlyoutWidth defaults to 480 and sets the measured width.
            FlyoutWidthProperty = DependencyProperty.Register("FlyoutWidth",
                typeof(double), typeof(ToastControl),
                new PropertyMetadata(480.0));

            IsExpandedProperty = DependencyProperty.Register("IsExpanded",
                typeof(bool), typeof(ToastControl),
                new PropertyMetadata(false, OnIsExpandedChanged));

            CloseToastCommand = new RoutedUICommand("Close Toast", "CloseToast", typeof(ToastControl));
            
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToastControl), new FrameworkPropertyMetadata(typeof(ToastControl)));
            // A class binding applies to every ToastControl instance, so no per-instance binding
            // is needed.
            CommandManager.RegisterClassCommandBinding(
                typeof(ToastControl),
                new CommandBinding(CloseToastCommand, ExecuteCloseToast, CanExecuteCloseToast));
        }

        private static void CanExecuteCloseToast(object sender, CanExecuteRoutedEventArgs e)
        {
            ToastControl flyout = sender as ToastControl;
            if (flyout != null)
            {
                // Only a ToastControl sender marks the query handled; other senders leave it
                // untouched.
                e.CanExecute = flyout.IsExpanded && flyout.IsEnabled;
                e.Handled = true;
            }
        }

        private static void ExecuteCloseToast(object sender, ExecutedRoutedEventArgs e)
        {
            ToastControl flyout = sender as ToastControl;
            if (flyout != null)
            {
                flyout.Close();
                e.Handled = true;
            }
        }
        
        public override void OnApplyTemplate()
        {
            // Detaches from the previous flyout so a reapplied template does not keep raising
            // Closed from old parts.
            if (_flyout != null)
            {
                _flyout.Collapsed -= OnFlyoutCollapsed;
            }

            // The as cast gives null when the part is missing or of another type, and then Closed
            // is never raised.
            _flyout = GetTemplateChild(PART_Flyout) as FlyoutContainer;

            if (_flyout != null)
            {
                _flyout.Collapsed += OnFlyoutCollapsed;
            }

            base.OnApplyTemplate();
        }
        
        private void OnFlyoutCollapsed(object sender, RoutedEventArgs e)
        {
            OnClosed();
        }

        /// <summary>
        /// Closes the flyout.
        /// </summary>
        public void Close()
        {
            // Only IsExpanded changes here; Closed follows separately when the flyout part raises
            // Collapsed.
            IsExpanded = false;
        }

        public event EventHandler Closed;

        /// <summary>
        /// Property changed handler.
        /// </summary>
        /// <param name="oldContent">Old value.</param>
        /// <param name="newContent">New value.</param>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            // Null content collapses the toast, and any other content expands it.
            IsExpanded = (newContent != null);
        }
        
        /// <summary>
        /// Measure the width and height of the toast.
        /// </summary>
        /// <returns>New size</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            double height = 0;
            // The width is always FlyoutWidth, whatever width is available.
            Size size = new Size(FlyoutWidth, availableSize.Height);

            UIElement child = Content as UIElement;
            if (null != child)
            {
                child.Measure(size);
                // A child with a desired height of 100, padding of 10 top and 10 bottom, and
                // margin of 5 top and 5 bottom gives 130. Content that is not a UIElement leaves
                // the height at 0.
                height = Math.Max(height, child.DesiredSize.Height + Padding.Top + Padding.Bottom + Margin.Top + Margin.Bottom);
            }

            size.Height = height;

            for (int i = 0; i < VisualChildrenCount; ++i)
            {
                UIElement c = GetVisualChild(i) as UIElement;
                if (null != c)
                {
                    // Every visual child is measured at the final width and height, and that same
                    // size is returned.
                    c.Measure(size);
                }
            }

            return size;
        }

        /// <summary>
        /// Raise <see cref="Closed"/> event.
        /// </summary>
        protected virtual void OnClosed()
        {
            // Raised from OnFlyoutCollapsed, with empty event arguments.
            Closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
