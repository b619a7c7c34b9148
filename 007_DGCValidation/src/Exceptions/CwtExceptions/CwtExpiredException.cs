/*
 * Internal CwtException subtype, so any handler that catches CwtException also catches it. Its
 * four constructors only forward to the matching base constructors.
 */
using System;
using System.Runtime.Serialization;

namespace DGC.Validation.Exceptions.CwtExceptions
{
    internal class CwtExpiredException : CwtException
    {
        public CwtExpiredException()
        {
        }

        public CwtExpiredException(string message) : base(message)
        {
        }

        public CwtExpiredException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected CwtExpiredException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
