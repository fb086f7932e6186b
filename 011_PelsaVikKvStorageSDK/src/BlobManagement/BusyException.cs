using System;

namespace PelsaVik.KvStorage.SDK.BlobManagement
{
    /// <summary><exception cref="Exception"/> indicating that the service is considering another request.</summary>
    [Obsolete("This type is no longer used.")]
    public class BusyException : Exception
    {
        /// <summary>
        /// Kept only so existing callers still compile; nothing in this library throws it.
        /// </summary>
        public BusyException() : base()
        {
        }
    }
}
