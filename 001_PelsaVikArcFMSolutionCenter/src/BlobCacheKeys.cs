/*
 * Holds two fixed string keys, named for window location and display info.
 */
namespace PelsaVik.ArcFMSolutionCenter;

public static class BlobCacheKeys
{
    public static readonly string WindowLocationKey = "WindowsLocation";
    public static readonly string DisplayInfoKey = "DisplayInfos";
}
