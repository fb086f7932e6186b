/*
 * Five toast kinds; a default ToastType is Information, the value 0.
 */
namespace PelsaVik.Desktop.Common.Enumerations
{
    public enum ToastType
    {
        Information,
        Status,
        Alert,
        Error,
        Completed
    }
}
