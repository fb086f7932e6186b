// Stand-in for Akavache's IBlobCache and ISecureBlobCache (package not served): a key/byte-array
// store whose operations run when called and report through an observable; a missing or expired
// key gives KeyNotFoundException.
using System;
using System.Collections.Generic;
using System.Reactive;

namespace Akavache
{
    public interface IBlobCache
    {
        IObservable<Unit> Insert(string key, byte[] data, DateTimeOffset? absoluteExpiration = null);

        IObservable<byte[]> Get(string key);

        IObservable<Unit> Invalidate(string key);

        IObservable<IEnumerable<string>> GetAllKeys();
    }

    /// <summary>
    /// The cache for secrets such as tokens.
    /// </summary>
    public interface ISecureBlobCache : IBlobCache
    {
    }
}
