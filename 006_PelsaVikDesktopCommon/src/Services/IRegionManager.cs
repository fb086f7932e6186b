/*
 * Looks up a UI region by string name, returned untyped as object.
 */
namespace PelsaVik.Desktop.Common.Services
{
    public interface IRegionManager
    {
        object GetRegion(string name);
    }
}
