// Stand-in for Akavache's BlobCache and Registrations (packages not served): the shared caches of
// one application, each kept in its own file under
// Environment.SpecialFolder.LocalApplicationData/<ApplicationName>/. The secure cache is kept apart
// from the others but is not encrypted.
using System;
using System.IO;
using System.Threading.Tasks;
using Akavache.Sqlite3;

namespace Akavache
{
    public static class BlobCache
    {
        private static readonly object Sync = new object();
        private static IBlobCache _userAccount;
        private static ISecureBlobCache _secure;

        /// <summary>
        /// Names the folder the caches are kept in; set it before a cache is first used.
        /// </summary>
        public static string ApplicationName { get; set; }

        public static IBlobCache UserAccount
        {
            get
            {
                lock (Sync)
                {
                    return _userAccount ?? (_userAccount = new SQLitePersistentBlobCache(CacheFile("UserAccount")));
                }
            }
        }

        public static ISecureBlobCache Secure
        {
            get
            {
                lock (Sync)
                {
                    return _secure ?? (_secure = new SecureBlobCache(CacheFile("Secure")));
                }
            }
        }

        /// <summary>
        /// Every write reaches its file before the call that made it completes, so there is nothing
        /// left to flush; the caches are let go and opened again from their files on next use.
        /// </summary>
        public static Task Shutdown()
        {
            lock (Sync)
            {
                _userAccount = null;
                _secure = null;
            }
            return Task.CompletedTask;
        }

        private static string CacheFile(string name)
        {
            if (string.IsNullOrWhiteSpace(ApplicationName))
            {
                throw new InvalidOperationException("Set BlobCache.ApplicationName before using a cache.");
            }
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                ApplicationName, name + ".json");
        }

        private sealed class SecureBlobCache : SQLitePersistentBlobCache, ISecureBlobCache
        {
            public SecureBlobCache(string databaseFile) : base(databaseFile)
            {
            }
        }
    }

    public static class Registrations
    {
        /// <summary>
        /// Sets the application name the caches are kept under and runs the caller's storage
        /// initialisation (for the real package, SQLite's).
        /// </summary>
        public static void Start(string applicationName, Action initializeSqlite = null)
        {
            BlobCache.ApplicationName = applicationName;
            initializeSqlite?.Invoke();
        }
    }
}
