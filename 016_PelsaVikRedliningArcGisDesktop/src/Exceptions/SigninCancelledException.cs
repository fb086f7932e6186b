/*
 * Declares a serializable exception type whose constructors only forward a message, an inner
 * exception or serialization data to the base Exception, adding no state of its own.
 */
using System;
using System.Runtime.Serialization;

namespace PelsaVik.Redlining.ArcGisDesktop.Exceptions
{
    [Serializable]
    public class SigninCancelledException : Exception
    {
        public SigninCancelledException()
        {
        }

        public SigninCancelledException(string message)
            : base(message)
        {
        }

        public SigninCancelledException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Serialization uses this constructor to rebuild the exception, since the type is marked
        /// Serializable.
        /// </summary>
        protected SigninCancelledException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
