/*
 * Lets the user pick an application theme through two template parts: a light/dark slide toggle
 * and one radio button per theme in ThemingManager.AvailableThemes. Both parts are kept in step
 * with ThemingManager.CurrentAppTheme. User clicks call ThemingManager.ApplyTheme and raise the
 * bubbling SelectedThemeChanged event, while ThemingManager.ThemeChanged is mirrored into
 * SelectedTheme, whose change callback applies that theme and re-syncs the parts. The _isSyncing
 * flag lets the sync step set IsChecked without the part handlers applying a theme again, and
 * TargetControl hands its element to ThemingManager and removes it on unload.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace PelsaVik.WindowsPresentation.Controls
{
    public class ThemeSelector : ContentControl
    {
        public static readonly DependencyProperty LightOrDarkOnlyProperty = DependencyProperty.Register(
            "LightOrDarkOnly", typeof(bool), typeof(ThemeSelector), 
            new PropertyMetadata(true, new PropertyChangedCallback(IsLightOrDarkOnlyChanged)));

        public bool LightOrDarkOnly
        {
            get => (bool)GetValue(LightOrDarkOnlyProperty);
            set => SetValue(LightOrDarkOnlyProperty, value);
        }

        /// <summary>
        /// Any change of this flag rebuilds both template parts through WireUpUiControls.
        /// </summary>
        private static void IsLightOrDarkOnlyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ThemeSelector themeSelector)
            {
                themeSelector.WireUpUiControls();
            }
        }

        public static readonly DependencyProperty SelectedThemeProperty = DependencyProperty.Register(
            "SelectedTheme", typeof(Theme), typeof(ThemeSelector),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedThemeChanged));

        /// <summary>
        /// This callback runs only when the value actually differs, so mirroring an unchanged
        /// CurrentAppTheme into SelectedTheme does not apply it again.
        /// </summary>
        private static void SelectedThemeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ThemeSelector themeSelector)
            {
                ThemingManager.ApplyTheme(themeSelector.SelectedTheme);
                themeSelector.SyncWithCurrentTheme();
            }
        }

        public static readonly DependencyProperty TargetControlProperty = DependencyProperty.Register(
            "TargetControl", typeof(ContentControl), typeof(ThemeSelector),
            new FrameworkPropertyMetadata(null, TargetControlChanged));

        private static void TargetControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var newValue = e.NewValue;
            // Only the new value is handled. When it is a FrameworkElement, it is added as a
            // ThemingManager target and removed again when that element unloads.
            if (newValue is FrameworkElement { } frameworkElement)
            {
                ThemingManager.AddTarget(frameworkElement);
                frameworkElement.Unloaded += (sender, args) =>
                {
                    ThemingManager.RemoveTarget(frameworkElement);
                };
            }
        }

        /// <summary>
        /// Bubbles from the selector after a pick through either template part. Theme changes that
        /// arrive through SelectedTheme or ThemingManager.ThemeChanged do not raise it.
        /// </summary>
        public static RoutedEvent SelectedThemeChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedThemeChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ThemeSelector));

        public Theme SelectedTheme
        {
            get => (Theme)GetValue(SelectedThemeProperty);
            set => SetValue(SelectedThemeProperty, value);
        }

        public ContentControl TargetControl
        {
            get => (ContentControl)GetValue(TargetControlProperty);
            set => SetValue(TargetControlProperty, value);
        }

        private SlideToggle _slideToggle;
        private ItemsControl _itemsControl;
        /// <summary>
        /// True only inside SyncWithCurrentTheme. The Checked and Unchecked handlers return at once
        /// while it is set, so setting IsChecked there applies no theme.
        /// </summary>
        private bool _isSyncing;

        static ThemeSelector()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ThemeSelector),
                new FrameworkPropertyMetadata(typeof(ThemeSelector)));
        }

        public ThemeSelector()
        {
            // ThemeChanged is a static event, so the handler is removed before it is added, which
            // keeps one subscription across repeated loads. It is dropped on unload so an unloaded
            // selector is not updated.
            Loaded += (_, _) =>
            {
                ThemingManager.ThemeChanged -= OnThemeChanged;
                ThemingManager.ThemeChanged += OnThemeChanged;
                // Catches up with a theme change made while unloaded.
                if (ThemingManager.CurrentAppTheme != null)
                    OnThemeChanged(null, null);
            };
            Unloaded += (_, _) => ThemingManager.ThemeChanged -= OnThemeChanged;
        }

        private void OnThemeChanged(object sender, object e)
        {
            SelectedTheme = ThemingManager.CurrentAppTheme;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template can be applied before Loaded, so the subscription is made here too,
            // with the same remove-then-add guard.
            ThemingManager.ThemeChanged -= OnThemeChanged;
            ThemingManager.ThemeChanged += OnThemeChanged;

            WireUpUiControls();
            SyncWithCurrentTheme();
        }

        private void WireUpUiControls()
        {
            WireUpSlideToggle();
            WireUpItemsControl();
        }

        private void WireUpItemsControl()
        {
            // A template without this part leaves the field null and the radio list is skipped.
            // PART_SlideToggle is handled the same way.
            _itemsControl = GetTemplateChild("PART_ItemsControl") as ItemsControl;

            if (_itemsControl != null)
            {
                // Clearing first lets the list be rebuilt, for example after LightOrDarkOnly
                // changes, without duplicate buttons.
                _itemsControl.Items.Clear();

                foreach (var availableTheme in ThemingManager.AvailableThemes)
                {
                    // IsChecked is set in the initializer before the Checked handler is attached,
                    // so building the list never applies a theme. The shared GroupName makes the
                    // buttons mutually exclusive.
                    var radioButton = new RadioButton()
                    {
                        Content = availableTheme.Name,
                        GroupName = "Themes",
                        Tag = availableTheme,
                        IsChecked = availableTheme == ThemingManager.CurrentAppTheme
                    };

                    radioButton.Checked += (sender, args) =>
                    {
                        // ignore sync operations
                        if (_isSyncing)
                        {
                            return;
                        }

                        // apply the chosen theme
                        ApplySelectedTheme(availableTheme);
                        // If this changes the value, SelectedThemeChanged applies the theme again
                        // and re-syncs the toggle and the other buttons.
                        SelectedTheme = availableTheme;

                        // notify the theme has changed
                        RaiseEvent(new RoutedEventArgs(SelectedThemeChangedEvent));
                    };

                    _itemsControl.Items.Add(radioButton);
                }
            }
        }

        private void WireUpSlideToggle()
        {
            _slideToggle = GetTemplateChild("PART_SlideToggle") as SlideToggle;

            if (_slideToggle != null)
            {
                // add a checked event handler to the slide toggle to sync the theme
                _slideToggle.Checked += (sender, args) =>
                {
                    // ignore sync operations
                    if (_isSyncing)
                    {
                        return;
                    }

                    // apply the theme based on the toggle state
                    ApplySelectedTheme(ThemingManager.Dark);

                    // notify the theme has changed
                    RaiseEvent(new RoutedEventArgs(SelectedThemeChangedEvent));
                };

                // add an unchecked event handler to the slide toggle to sync the theme
                _slideToggle.Unchecked += (sender, args) =>
                {
                    // ignore sync operations
                    if (_isSyncing)
                    {
                        return;
                    }

                    // apply the theme based on the toggle state
                    ApplySelectedTheme(ThemingManager.Light);

                    // notify the theme has changed
                    RaiseEvent(new RoutedEventArgs(SelectedThemeChangedEvent));
                };
            }
        }

        #region Methods

        private static void ApplySelectedTheme(Theme theme)
        {
            // A null theme is ignored, and nothing is applied.
            if (theme == null) return;

            ThemingManager.ApplyTheme(theme);
        }

        /// <summary>
        /// Pushes CurrentAppTheme into both parts and returns it, treating a null current theme as
        /// Light. Example: with a third theme current, the toggle is checked as it would be for
        /// Dark, since only Light leaves it unchecked, and only that theme's radio button is
        /// checked.
        /// </summary>
        private Theme SyncWithCurrentTheme()
        {
            _isSyncing = true;

            try
            {
                // get the current theme
                var currentTheme = ThemingManager.CurrentAppTheme ?? ThemingManager.Light;

                // determine if the toggle is checked versus dark or unchecked versus light
                var toggleIsChecked = currentTheme != ThemingManager.Light;

                // set the toggle to the current theme
                if (_slideToggle != null && _slideToggle.IsChecked != toggleIsChecked)
                {
                    // IsChecked is written only when it differs, so an unchanged toggle raises no
                    // Checked or Unchecked event.
                    _slideToggle.IsChecked = toggleIsChecked;
                }

                if (_itemsControl != null)
                {
                    foreach (var item in (IEnumerable)_itemsControl.Items)
                    {
                        if (item is RadioButton radioButton)
                        {
                            // Each button's Tag holds its theme. The button whose Tag equals the
                            // current theme is checked, and every other button is cleared.
                            radioButton.IsChecked = (radioButton.Tag as Theme) == currentTheme;
                        }
                    }
                }

                return currentTheme;
            }
            finally
            {
                // The finally block resets the flag even if a handler throws, so later user clicks
                // are not ignored.
                _isSyncing = false;
            }
        }

        #endregion
    }
}
