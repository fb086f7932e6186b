/*
 * Enumerates the icon kinds a dialog view model can display.
 */
namespace PelsaVik.Desktop.Common.ViewModels
{
    public enum DialogIcon
    {
        None,
        Ok,
        Error,
        Alert,
        Critical,
        NonCritical,
        Warning
    }
}
