using System;

namespace PelsaVik.Services.Common.SDK
{
    

    /// <summary>
    /// Wraps a <see cref="IProgress{T}" /> and provides singleton support for the value type
    /// </summary>
    internal class NullProgress<T> : IProgress<T>
    {
        /// <summary>
        /// One instance is created lazily for each T and shared, since a progress that does nothing
        /// has no state to keep apart.
        /// </summary>
        public static readonly Lazy<IProgress<T>> Shared = new Lazy<IProgress<T>>(() => new NullProgress<T>());

        private NullProgress()
        {
        }

        public void Report(T value)
        {
        }
    }
}
