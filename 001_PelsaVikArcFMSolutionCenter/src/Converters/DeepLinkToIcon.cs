using System.Globalization;
using System.Windows;
using System.Windows.Data;
using PelsaVik.ArcFMSolutionCenter.Contracts;
using PelsaVik.ArcFMSolutionCenter.Modules;
using PelsaVik.ArcFMSolutionCenter.ViewModels;

namespace PelsaVik.ArcFMSolutionCenter.Converters
{
    /// <summary>
    /// The icon of the pane a deep link points to, else the generic logo.
    /// </summary>
    public class DeepLinkToIcon : IValueConverter
    {
        /// <summary>
        /// The shell's pane host, whose cards are searched; set when it is created.
        /// </summary>
        public static SolutionCenterViewModel SolutionCenterViewModel { get; set; }

        /// <summary>
        /// The card whose deep link name, else whose name, is the link's plugin name.
        /// </summary>
        internal static PluginCardViewModel FindCard(DeepLinkArgs deepLinkArgs)
        {
            var plugins = SolutionCenterViewModel?.Plugins;
            if (deepLinkArgs?.PluginName == null || plugins == null)
                return null;
            return DeepLinkProcessorModule.FindCard(plugins, deepLinkArgs.PluginName);
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            FindCard(value as DeepLinkArgs)?.PluginIcon ?? Application.Current?.Resources["GenericAppLogoPath"];

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
