/*
 * Exception raised while reading a CWT. CWT.initialize throws it when the decoded bytes are not a
 * CBOR map, and CwtExpiredException derives from it.
 */
using System;
using System.Runtime.Serialization;

namespace DGC.Validation.Exceptions
{
    public class CwtException : Exception
    {
        public CwtException()
        {
        }

        public CwtException(string message) : base(message)
        {
        }

        public CwtException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected CwtException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
