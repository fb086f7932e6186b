/*
 * An exception type with no message or data of its own.
 */
using System;

namespace PelsaVik.Client.Auth
{
    public class TokenRevokedException : Exception
    {
        public TokenRevokedException()
        {
        }
    }
}
