using System.Globalization;
using System.Windows.Data;
using PelsaVik.ArcFMSolutionCenter.Contracts;

namespace PelsaVik.ArcFMSolutionCenter.Converters
{
    /// <summary>
    /// The name of the pane a deep link points to, else the link's own plugin name.
    /// </summary>
    public class DeepLinkToPluginName : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var deepLinkArgs = value as DeepLinkArgs;
            return DeepLinkToIcon.FindCard(deepLinkArgs)?.AppName ?? deepLinkArgs?.PluginName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }
}
