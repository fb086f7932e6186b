using System;
using Akavache.Sqlite3;

namespace PelsaVik.Redlining.ArcGisDesktop
{
 [Preserve]
    public static class LinkerPreserve
    {
        static LinkerPreserve()
        {
            // Naming the SQLite cache type keeps it referenced so it is not trimmed; the
            // constructor throws, so this class must never be touched at run time.
            throw new Exception(typeof(SQLitePersistentBlobCache).FullName);
        }
    }

    /// <summary>
    /// This exists to prevent the .NET native compiler from trimming out these types
    /// </summary>
    public class PreserveAttribute : Attribute
    {
    }

}
