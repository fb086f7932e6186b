/*
 * Attached ForceOn property that turns on keyboard cues for an element by writing
 * KeyboardNavigation's non-public ShowKeyboardCues property. The static constructor fetches that
 * property through reflection. Turning ForceOn off clears the local value, so the inherited or
 * default state applies again.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace PelsaVik.WindowsPresentation.Behaviors
{
    internal static class KeyboardCues
    {
        public static readonly DependencyProperty ForceOnProperty =
            DependencyProperty.RegisterAttached("ForceOn", typeof(bool), typeof(KeyboardCues),
            new PropertyMetadata(false, OnForceOnChanged));

        static KeyboardCues()
        {
            // If the non-public field is not found, ShowKeyboardCuesProperty stays null.
            var p = typeof(KeyboardNavigation).GetField("ShowKeyboardCuesProperty", BindingFlags.NonPublic | BindingFlags.Static);
            if (p != null)
                ShowKeyboardCuesProperty = (DependencyProperty) p.GetValue(null);
        }

        public static DependencyProperty ShowKeyboardCuesProperty { get; set; }

        private static void OnForceOnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
                d.SetValue(ShowKeyboardCuesProperty, true);
            else
                d.ClearValue(ShowKeyboardCuesProperty);
        }

        public static bool GetForceOn(DependencyObject obj)
        {
            return (bool) obj.GetValue(ForceOnProperty);
        }

        public static void SetForceOn(DependencyObject obj, bool value)
        {
            obj.SetValue(ForceOnProperty, value);
        }
    }
}
