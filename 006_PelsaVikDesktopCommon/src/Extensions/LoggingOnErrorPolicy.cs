/*
 * Adds a rethrow switch and cleanup callback to retry settings.
 */
using System;

namespace PelsaVik.Desktop.Common.Extensions
{
    public class LoggingOnErrorPolicy : RetryOnErrorPolicy
    {
        public bool Rethrow { get; set; }
        public Action CleanUpAction { get; set; }
    }
}
