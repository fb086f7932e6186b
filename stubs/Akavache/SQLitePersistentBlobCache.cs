// Stand-in for Akavache.Sqlite3.SQLitePersistentBlobCache (package not served): a persistent blob
// cache. Instead of a SQLite database it keeps its entries in one JSON file (key -> bytes and
// expiry), rewritten on every change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Newtonsoft.Json;

namespace Akavache.Sqlite3
{
    public class SQLitePersistentBlobCache : IBlobCache
    {
        private readonly string _databaseFile;
        private readonly Dictionary<string, Entry> _entries;

        public SQLitePersistentBlobCache(string databaseFile)
        {
            _databaseFile = databaseFile;
            _entries = File.Exists(databaseFile)
                ? JsonConvert.DeserializeObject<Dictionary<string, Entry>>(File.ReadAllText(databaseFile)) ?? new Dictionary<string, Entry>()
                : new Dictionary<string, Entry>();
        }

        public IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null)
        {
            return Run(() =>
            {
                _entries[key] = new Entry { Value = data, Expires = absoluteExpiration };
                Save();
                return Unit.Default;
            });
        }

        public IObservable<byte[]> Get(string key)
        {
            return Run(() =>
            {
                // An expired entry reads as missing, as in Akavache, but this stub keeps it in the
                // dictionary and file until its key is inserted again or invalidated.
                if (!_entries.TryGetValue(key, out var entry) || entry.IsExpired)
                {
                    throw new KeyNotFoundException($"The given key '{key}' was not present in the cache.");
                }
                return entry.Value;
            });
        }

        public IObservable<Unit> Invalidate(string key)
        {
            return Run(() =>
            {
                if (_entries.Remove(key))
                {
                    Save();
                }
                return Unit.Default;
            });
        }

        public IObservable<IEnumerable<string>> GetAllKeys()
        {
            return Run(() => (IEnumerable<string>)_entries.Where(e => !e.Value.IsExpired).Select(e => e.Key).ToList());
        }

        /// <summary>
        /// The work is done at once, whether or not anyone subscribes; its result or error is then
        /// handed to every subscriber.
        /// </summary>
        private IObservable<T> Run<T>(Func<T> operation)
        {
            try
            {
                // The operation runs on the caller's thread under a lock on the dictionary,
                // whereas Akavache's SQLite cache queues work to a background scheduler.
                lock (_entries)
                {
                    return Observable.Return(operation());
                }
            }
            catch (Exception e)
            {
                return Observable.Throw<T>(e);
            }
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_databaseFile)));
            File.WriteAllText(_databaseFile, JsonConvert.SerializeObject(_entries));
        }

        private sealed class Entry
        {
            public byte[] Value { get; set; }

            public DateTimeOffset? Expires { get; set; }

            [JsonIgnore]
            public bool IsExpired => Expires.HasValue && Expires.Value <= DateTimeOffset.Now;
        }
    }
}
