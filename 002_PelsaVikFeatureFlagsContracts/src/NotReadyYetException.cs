/*
 * Exception type that hands its message to the base Exception constructor.
 */
using System;

namespace PelsaVik.FeatureFlags.Contracts
{
    public class NotReadyYetException : Exception
    {
        public NotReadyYetException(string message) : base(message) { }
    }
}
