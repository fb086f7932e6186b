using System.Globalization;
using System.Windows.Input;

namespace PelsaVik.Desktop.Common.Input
{
    public static class InputGestureExtensions
    {
        /// <summary>
        /// The gesture as shown to a user, such as "Ctrl+F" or "Alt+Left"; equal key combinations
        /// give equal strings.
        /// </summary>
        public static string ToDisplayString(this InputGesture gesture)
        {
            switch (gesture)
            {
                case KeyGesture keyGesture:
                    return keyGesture.GetDisplayStringForCulture(CultureInfo.CurrentCulture);
                case MouseGesture mouseGesture:
                    var modifiers = (string)new ModifierKeysConverter().ConvertTo(null, CultureInfo.CurrentCulture, mouseGesture.Modifiers, typeof(string));
                    return string.IsNullOrEmpty(modifiers) ? mouseGesture.MouseAction.ToString() : modifiers + "+" + mouseGesture.MouseAction;
                default:
                    return gesture?.ToString() ?? string.Empty;
            }
        }
    }
}
