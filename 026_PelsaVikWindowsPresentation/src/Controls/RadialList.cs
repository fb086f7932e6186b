/*
 * An ItemsControl that feeds its ring size to RadialPanel attached properties and moves keyboard
 * focus among its item containers with the arrow keys. The last focused RadialListItem is kept in
 * _selected. Arrow keys step from it forward or backward, skipping items that cannot take focus
 * and wrapping around at the ends. SetSelectedItem raises the bubbling SelectedItemChanged event
 * and passes the previously reported item as the old value.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace PelsaVik.WindowsPresentation.Controls
{
    [StyleTypedProperty(Property="ItemContainerStyle", StyleTargetType=typeof (RadialListItem))]
    public class RadialList : ItemsControl
    {
        // Using a DependencyProperty as the backing store for RingRadius.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty RingRadiusProperty =
            DependencyProperty.Register(nameof(RingRadius), typeof(double), typeof(RadialList),
                new FrameworkPropertyMetadata(120d, FrameworkPropertyMetadataOptions.AffectsRender, OnShapeChanged));

        // Using a DependencyProperty as the backing store for RingThickness.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty RingThicknessProperty =
            DependencyProperty.Register(nameof(RingThickness), typeof(double), typeof(RadialList),
                new FrameworkPropertyMetadata(60d, FrameworkPropertyMetadataOptions.AffectsRender, OnShapeChanged));


        static RadialList()
        {
            // Points the default style key at this type, so a theme style keyed on RadialList is
            // applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadialList), new FrameworkPropertyMetadata(typeof(RadialList)));
            // Turns off built-in arrow-key navigation, so arrow keys are left to OnPreviewKeyDown
            // and its wrap-around logic.
            KeyboardNavigation.DirectionalNavigationProperty.OverrideMetadata(typeof(RadialList),
                new FrameworkPropertyMetadata(KeyboardNavigationMode.None));
            // With Once, Tab moves focus into the list a single time and then leaves it, instead
            // of visiting every item.
            KeyboardNavigation.TabNavigationProperty.OverrideMetadata(typeof(RadialList),
                new FrameworkPropertyMetadata(KeyboardNavigationMode.Once));
        }

        /// <summary>
        /// Container that last received keyboard focus inside the list. Arrow moves start from it,
        /// and null makes them start from an end of the list.
        /// </summary>
        private RadialListItem _selected;

        //--------------------------------------------------
        #region Properties
        public double RingRadius
        {
            get { return (double)GetValue(RingRadiusProperty); }
            set { SetValue(RingRadiusProperty, value); }
        }

        public double RingThickness
        {
            get { return (double)GetValue(RingThicknessProperty); }
            set { SetValue(RingThicknessProperty, value); }
        }

        protected override bool HandlesScrolling
        {
            get { return false; }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            // If focus lands on an element that is not a RadialListItem, this becomes null, so the
            // next arrow move starts from the first or last item.
            _selected = e.NewFocus as RadialListItem;
        }

        /// <summary>
        /// Shared callback for RingRadius and RingThickness, so a change to either one recomputes
        /// both radii.
        /// </summary>
        private static void OnShapeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RadialList)d).UpdateAttachedProperties();
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            // Cleared because the item set changed and the remembered container may no longer
            // belong to the list.
            this._selected = null;
            base.OnItemsChanged(e);
        }

        void UpdateAttachedProperties()
        {
            double outerRadius = RingRadius;
            RadialPanel.SetOuterRadius(this, outerRadius);

            // The inner radius is the outer radius minus the thickness, floored at zero. For
            // example, 120 and 60 give 60, and 120 and 150 give 0.
            double innerRadius = Math.Max(0, outerRadius - RingThickness);
            RadialPanel.SetInnerRadius(this, innerRadius);
        }


        #endregion

        //--------------------------------------------------
        #region SelectedItemChanged event
        internal static readonly RoutedEvent SelectedItemChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedItemChanged",
                RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(RadialList));


        internal void SetSelectedItem(object item)
        {
            // The old value is whatever the previous call passed, and it is null on the first
            // call. It is updated only after the event has been raised.
            RoutedPropertyChangedEventArgs<object> args =
                new RoutedPropertyChangedEventArgs<object>(_priorItem, item);
            args.RoutedEvent = RadialList.SelectedItemChangedEvent;
            RaiseEvent(args);
            _priorItem = item;
        }

        // Provide CLR accessors for the event
        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged
        {
            add { AddHandler(SelectedItemChangedEvent, value); }
            remove { RemoveHandler(SelectedItemChangedEvent, value); }
        }

        #endregion

        private object _priorItem;

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already RadialListItem are used as their own containers; other items
            // get a generated container.
            return item is RadialListItem;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // The preview phase catches arrow keys before the focused item handles them. Marking
            // them handled stops further processing; other keys pass through untouched.
            base.OnPreviewKeyDown(e);
            if (Items.Count < 1) return;
            switch(e.Key)
            {
                case Key.Left:
                case Key.Up:
                    MoveFocusBackward();
                    e.Handled = true;
                    break;
                case Key.Right:
                case Key.Down:
                    MoveFocusForward();
                    e.Handled = true;
                    break;
            }
        }

        internal void FocusOnInitialItem()
        {
            _selected = null;
            // With _selected cleared, MoveFocusForward focuses the first focusable item. It is
            // queued at Input priority so it runs after higher-priority work that is already
            // waiting, such as layout.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(MoveFocusForward));
        }

        /// <summary>
        /// Example: for items A, B (disabled) and C with A selected, B is skipped and C gets focus.
        /// With C selected, the first loop finds nothing after it, so the second loop wraps around
        /// to A.
        /// </summary>
        void MoveFocusForward()
        {
            int total = Items.Count;
            // With no items there is nowhere to move, so focus stays put.
            if (total < 1) return;
            if (_selected != null)
            {
                bool foundIt = false;
                for (int i = 0; i < total; i++)
                {
                    RadialListItem item = GetRadialListItem(i);
                    if (foundIt && CanFocusOnItem(item))
                    {
                        FocusOnListItem(item);
                        return;
                    }
                    else if (item == _selected)
                        foundIt = true;
                }
            }
            for (int i = 0; i < total; i++)
            {
                RadialListItem item = GetRadialListItem(i);
                if (CanFocusOnItem(item))
                {
                    FocusOnListItem(item);
                    return;
                }
            }
        }

        private static bool CanFocusOnItem(RadialListItem item)
        {
            // A container that has not been generated yet comes back as null and is skipped.
            return (item != null && item.Focusable && item.IsEnabled);
        }

        private void FocusOnListItem(RadialListItem item)
        {
            // Only requests focus here. _selected is updated later, in OnGotKeyboardFocus, once
            // keyboard focus actually arrives.
            FocusManager.SetFocusedElement(this, item);
        }

        /// <summary>
        /// Mirror of MoveFocusForward that scans from the end. With A selected it wraps to the last
        /// focusable item.
        /// </summary>
        void MoveFocusBackward()
        {
            int total = Items.Count;
            if (total < 1) return;
            if (_selected != null)
            {
                bool foundIt = false;
                for (int i = total - 1; i > -1; i--)
                {
                    RadialListItem item = GetRadialListItem(i);
                    if (foundIt && CanFocusOnItem(item))
                    {
                        FocusOnListItem(item);
                        return;
                    }
                    else if (item == _selected)
                        foundIt = true;
                }
            }
            for (int i = total - 1; i > -1; i--)
            {
                RadialListItem item = GetRadialListItem(i);
                if (CanFocusOnItem(item))
                {
                    FocusOnListItem(item);
                    return;
                }
            }
        }

        private RadialListItem GetRadialListItem(int index)
        {
            // Returns null for an index whose container has not been generated.
            FrameworkElement element = ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement;
            RadialListItem item = element as RadialListItem;
            if (item != null) return item;
            // A generated ContentPresenter is accepted only if its first visual child is a
            // RadialListItem; otherwise the result is null.
            ContentPresenter presenter = element as ContentPresenter;
            if (presenter == null) return null;
            if (VisualTreeHelper.GetChildrenCount(presenter) < 1)
                return null;
            return VisualTreeHelper.GetChild(presenter, 0) as RadialListItem;
        }

    }
}
