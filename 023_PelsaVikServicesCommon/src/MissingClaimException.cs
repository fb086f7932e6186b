/*
 * An exception type that carries only a message, passed straight to the base Exception.
 */
using System;

namespace PelsaVik.Services.Common
{
    public class MissingClaimException : Exception
    {
        public MissingClaimException(string message) : base(message)
        {
        }
    }
}
