using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace PelsaVik.WindowsPresentation.Controls
{
    /// <summary>
    /// A tab control that supports a tabbed toolbar with an overlay toolbar (similar to the interface of Microsoft Word or Visual Studio)
    /// </summary>
    [TemplatePart(Name = "PART_ExpandingHost", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_OverlayHost", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_ContentContainer", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_HeaderPanel", Type = typeof(TabPanel))]
    [TemplateVisualState(Name = "Expanded", GroupName = "Layout")]
    [TemplateVisualState(Name = "Collapsed", GroupName = "Layout")]
    public class ToolbarTabControl : TabControl
    {
        /// <summary>
        /// Identifies the <see cref="IsInOverlayModeProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty IsInOverlayModeProperty = DependencyProperty.Register(
            nameof(IsInOverlayMode), typeof(bool), typeof(ToolbarTabControl),
            new PropertyMetadata(false, OnOverlayModeChanged));

        /// <summary>
        /// Identifies the <see cref="IsExpandedProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty IsExpandedProperty =
            DependencyProperty.Register(nameof(IsExpanded), typeof(bool), typeof(ToolbarTabControl),
                new PropertyMetadata(true, OnIsExpandedChanged));


        /// <summary>
        /// Identifies the <see cref="IsOverlayingProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty IsOverlayingProperty =
            DependencyProperty.Register(nameof(IsOverlaying), typeof(bool), typeof(ToolbarTabControl),
                new PropertyMetadata(false));

        /// <summary>
        /// Identifies the <see cref="ToolbarHeightProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ToolbarHeightProperty =
            DependencyProperty.Register(nameof(ToolbarHeight), typeof(double), typeof(ToolbarTabControl),
                new PropertyMetadata(30.0));


        /// <summary>
        /// Identifies the <see cref="PreTabItemsTemplateProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty PreTabItemsTemplateProperty = DependencyProperty.Register(
            nameof(PreTabItemsTemplate), typeof(DataTemplate), typeof(ToolbarTabControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange));

        /// <summary>
        /// Identifies the <see cref="PreTabItemsProperty"/> dependency property
        /// </summary>
        public static readonly DependencyProperty PreTabItemsProperty = DependencyProperty.Register(
            nameof(PreTabItems), typeof(object), typeof(ToolbarTabControl), new PropertyMetadata(null));

        private FrameworkElement _contentContainer;
        private FrameworkElement _expandingHost;
        private FrameworkElement _overlayHost;

        static ToolbarTabControl()
        {
            // The theme style keyed by this type is used as the default look.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToolbarTabControl),
                new FrameworkPropertyMetadata(typeof(ToolbarTabControl)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolbarTabControl"/> class
        /// </summary>
        public ToolbarTabControl()
        {
            // Local values override any style setter for these two properties.
            PreTabItemsTemplate = new DataTemplate();
            PreTabItems = new object();
        }

        /// <summary>
        /// Gets or sets the items to be displayed before the normal toolbar tab items
        /// </summary>
        public object PreTabItems
        {
            get => GetValue(PreTabItemsProperty);
            set => SetValue(PreTabItemsProperty, value);
        }

        /// <summary>
        /// Gets or sets the template for <see cref="PreTabItems"/>
        /// </summary>
        public DataTemplate PreTabItemsTemplate
        {
            get => (DataTemplate)GetValue(PreTabItemsTemplateProperty);
            set => SetValue(PreTabItemsTemplateProperty, value);
        }


        /// <summary>
        /// Gets or sets a value indicating whether the tabs should appear as overlay (like in Microsoft Word or Visual Studio)
        /// </summary>
        public bool IsInOverlayMode
        {
            get => (bool)GetValue(IsInOverlayModeProperty);
            set => SetValue(IsInOverlayModeProperty, value);
        }


        /// <summary>
        /// Gets or sets a value indicating whether the tab control is expanded and show the selected tab content
        /// </summary>
        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="ToolbarTabControl"/> is overlaying.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is overlaying; otherwise, <c>false</c>.
        /// </value>
        public bool IsOverlaying
        {
            get => (bool)GetValue(IsOverlayingProperty);
            set => SetValue(IsOverlayingProperty, value);
        }

        /// <summary>
        /// Gets or sets the height of the toobar/ribbon.
        /// </summary>
        /// <value>
        /// The height of the ribbon.
        /// </value>
        public double ToolbarHeight
        {
            get => (double)GetValue(ToolbarHeightProperty);
            set => SetValue(ToolbarHeightProperty, value);
        }

        private static void OnOverlayModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var owner = (ToolbarTabControl)d;
            // This runs only when the value actually changes; it moves the content container
            // between the two hosts.
            if ((bool)e.NewValue)
                owner.SetToOverlay();
            else
                owner.SetToExpand();
        }

        private void SetToExpand()
        {
            // The template has not been applied yet, or it lacks the part. OnApplyTemplate calls
            // this again, so a mode set earlier still takes effect.
            if (_contentContainer == null)
            {
                return;
            }

            // The container is already in the target host, so it is not removed and re-added.
            if (_contentContainer.Parent == _expandingHost)
            {
                return;
            }

            // A FrameworkElement can have only one parent, so it must be detached from the docked
            // host before the overlay host can take it. Adding it first would throw.
            RemoveChild(_overlayHost, _contentContainer);
            AddChild(_expandingHost, _contentContainer);
        }

        private void SetToOverlay()
        {
            if (_contentContainer == null)
            {
                return;
            }

            if (_contentContainer.Parent == _overlayHost)
            {
                return;
            }

            // The container must be detached from the overlay host before the docked host can take
            // it; see the mirror step in SetToExpand.
            RemoveChild(_expandingHost, _contentContainer);
            AddChild(_overlayHost, _contentContainer);
        }

        private static void RemoveChild(FrameworkElement element, FrameworkElement child)
        {
            // A Decorator holds a single child, so it is cleared whatever child is passed. A host
            // that is neither a Decorator nor a Panel is left unchanged.
            switch (element)
            {
                case Decorator decorator:
                    decorator.Child = null;
                    break;
                case Panel panel:
                    panel.Children.Remove(child);
                    break;
            }
        }

        private static void AddChild(FrameworkElement element, FrameworkElement child)
        {
            switch (element)
            {
                case Decorator decorator:
                    decorator.Child = child;
                    break;
                case Panel panel:
                    panel.Children.Add(child);
                    break;
            }
        }

        private static void OnIsExpandedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tabControl = (ToolbarTabControl)d;

            // A change to IsExpanded animates through the Layout visual states when transitions
            // exist.
            if ((bool)e.NewValue)
            {
                VisualStateManager.GoToState(tabControl, "Expanded", true); // use transitions if possible
                tabControl.SetFocusOnToolbar(); // Workaround for Buttons can not get keyboard control right away, if gotten a focused toolbar control 
            }
            else
            {
                VisualStateManager.GoToState(tabControl, "Collapsed", true);
            }

            // The new expansion state is pushed to every tab item.
            SetTabLayout(tabControl);
        }

        private void SetFocusOnToolbar()
        {
            // Focus is moved only while the overlay is open; docked mode leaves focus alone.
            if (!IsExpanded || !IsInOverlayMode)
                return;

            // The first focusable element inside the selected content receives keyboard focus.
            if (SelectedContent is UIElement tb)
                tb.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
        }

        /// <summary>
        /// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>.
        /// In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _expandingHost = this.GetTemplateChild<FrameworkElement>("PART_ExpandingHost");
            _overlayHost = this.GetTemplateChild<FrameworkElement>("PART_OverlayHost");
            _contentContainer = this.GetTemplateChild<FrameworkElement>("PART_ContentContainer");
            // Overlay mode starts collapsed so the floating content does not cover the window when
            // the control first appears.
            if (IsInOverlayMode)
            {
                IsExpanded = false;
                SetToOverlay();
            }
            else
            {
                SetToExpand();
            }

            // The state is set here without transitions for the first display. This also covers
            // the case where IsExpanded did not change, so its callback never ran.
            VisualStateManager.GoToState(this, IsExpanded ? "Expanded" : "Collapsed",
                false);

            SetTabLayout(this);

            var tabPanel = this.GetTemplateChild<TabPanel>("PART_HeaderPanel");
            tabPanel?.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(HandleExpansion),
                true); // We need this handler, however all mouse button events are handled by the panel or the tab item

            // This is null while the control is not yet in a window. Outside-click and
            // deactivation closing then stay off.
            var parentWindow = Window.GetWindow(this);
            if (parentWindow != null)
            {
                parentWindow.Deactivated += ParentWindowDeactivated;
                Mouse.AddPreviewMouseDownHandler(parentWindow, HandleWindowMouseDown);
            }
        }

        private void HandleWindowMouseDown(object sender, MouseButtonEventArgs e)
        {
            // IsMouseOver is true for clicks on the headers or on content inside this control's
            // tree, so those clicks leave the overlay open.
            if (IsExpanded && IsInOverlayMode && !IsMouseOver)
                IsExpanded = false;
        }

        private void ParentWindowDeactivated(object sender, EventArgs e)
        {
            // Switching windows closes only the overlay; docked content stays open.
            if (IsInOverlayMode)
            {
                IsExpanded = false;
            }
        }

        private void HandleExpansion(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 1)
            {
                // This runs in the tunnelling preview phase, before the TabItem handles the click,
                // so SelectedItem is still the tab that was selected before this click. A click on
                // a different tab therefore fails the header test and expands the control.
                if (IsExpanded
                    && IsInOverlayMode && IsButtonEventInSelectedHeader(e))
                    IsExpanded = false;
                else
                    IsExpanded = true;
            }
            else if (e.ClickCount == 2 && IsButtonEventInSelectedHeader(e))
            {
                // For an ExpandingContainer, the control is forced open and snapped to Expanded
                // without a transition after the toggle. Otherwise only the mode flips, and
                // expansion stays as the first click left it.
                if (_contentContainer is ExpandingContainer)
                {
                    IsInOverlayMode = !IsInOverlayMode;
                    IsExpanded = true;
                    VisualStateManager.GoToState(this, "Expanded", false);
                }
                else
                {
                    IsInOverlayMode = !IsInOverlayMode;
                }
            }
        }

        private bool IsButtonEventInSelectedHeader(MouseButtonEventArgs e)
        {
            // This is false when the selected item is not itself a ToolbarTabItem, for example a
            // bound data item.
            return SelectedItem is ToolbarTabItem tti && tti.IsMouseEventWithinHeader(e);
        }


        private static void SetTabLayout(ToolbarTabControl control)
        {
            // Every ToolbarTabItem copies the control's IsExpanded value; items of other types are
            // skipped.
            foreach (ToolbarTabItem tabItem in control.Items.OfType<ToolbarTabItem>())
            {
                tabItem.IsExpanded = control.IsExpanded;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Controls.Primitives.Selector.SelectionChanged"/> event.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            // Items stay in sync when the selection moves.
            SetTabLayout(this);
        }


        /// <summary>
        /// Called when the <see cref="P:System.Windows.Controls.ItemsControl.Items"/> property changes.
        /// </summary>
        /// <param name="e">Information about the change.</param>
        protected override void OnItemsChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            // Newly added items receive the current expansion state.
            SetTabLayout(this);
        }

        /// <summary>
        /// When implemented in a derived class, returns class-specific <see cref="T:System.Windows.Controls.ContentControl"/> instances that are used to determine whether the specified item is (or is eligible to be) its own container.
        /// </summary>
        /// <returns>
        /// The <see cref="T:System.Windows.Controls.ContentControl"/> instance to check.
        /// </returns>
        protected override DependencyObject GetContainerForItemOverride() =>
            new ToolbarTabItem { IsExpanded = IsExpanded };
    }
}
