/*
 * Common base exception for CertificateException, ValidationException and VerificationException,
 * so callers can catch all of those failures with one handler. Its constructors forward unchanged
 * to Exception.
 */
using System;
using System.Runtime.Serialization;

namespace DGC.Validation.Exceptions
{
    public class DgcException : Exception
    {
        public DgcException()
        {
        }

        public DgcException(string message) : base(message)
        {
        }

        public DgcException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected DgcException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
