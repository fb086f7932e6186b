/*
 * The icon is typed as object, so any representation fits.
 */
namespace PelsaVik.ArcFMSolutionCenter.Contracts;

public interface IProvidePluginIcon
{
    object PluginIcon { get; }
}
