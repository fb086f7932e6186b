using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace PelsaVik.WindowsPresentation
{
    /// <summary>
    /// Swaps the theme resource dictionary merged into the application and into each registered
    /// target element.
    /// </summary>
    public static class ThemingManager
    {
        private static readonly List<FrameworkElement> Targets = new List<FrameworkElement>();

        public static Theme Light { get; } = new Theme { Name = "Light" };

        public static Theme Dark { get; } = new Theme { Name = "Dark" };

        public static IEnumerable<Theme> AvailableThemes { get; } = new[] { Light, Dark };

        public static Theme CurrentAppTheme { get; private set; }

        public static event EventHandler ThemeChanged;

        public static void AddTarget(FrameworkElement target)
        {
            if (!Targets.Contains(target))
                Targets.Add(target);
            if (CurrentAppTheme != null)
                ApplyTheme(target, CurrentAppTheme);
        }

        public static void RemoveTarget(FrameworkElement target)
        {
            Targets.Remove(target);
        }

        /// <summary>
        /// Makes the theme the application's: applied to the application and every target, then
        /// ThemeChanged is raised. Re-applying the current theme does nothing.
        /// </summary>
        public static void ApplyTheme(Theme theme)
        {
            if (theme == null || theme == CurrentAppTheme)
                return;

            CurrentAppTheme = theme;
            if (Application.Current != null)
                ApplyTheme(Application.Current, theme);
            foreach (var target in Targets.ToArray())
                ApplyTheme(target, theme);

            ThemeChanged?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Applies the theme to one element or application only, on its own dispatcher.
        /// </summary>
        public static void ApplyTheme(DispatcherObject target, Theme theme)
        {
            if (target == null || theme == null)
                return;

            target.Dispatcher.Invoke(() =>
            {
                var resources = target is Application application
                    ? application.Resources
                    : (target as FrameworkElement)?.Resources;
                if (resources == null)
                    return;

                var themeSources = AvailableThemes.Select(t => GetSource(t).OriginalString).ToList();
                foreach (var old in resources.MergedDictionaries.Where(d => d.Source != null && themeSources.Contains(d.Source.OriginalString)).ToList())
                    resources.MergedDictionaries.Remove(old);
                resources.MergedDictionaries.Add(new ResourceDictionary { Source = GetSource(theme) });
            });
        }

        private static Uri GetSource(Theme theme)
        {
            return new Uri($"/PelsaVik.WindowsPresentation;component/Themes/{theme.Name}.xaml", UriKind.Relative);
        }
    }
}
