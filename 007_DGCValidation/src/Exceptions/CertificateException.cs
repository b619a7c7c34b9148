/*
 * Defines CertificateException, an internal DgcException subtype with the usual four exception
 * constructors. Each constructor passes its arguments to the matching DgcException constructor.
 */
using System;
using System.Runtime.Serialization;

namespace DGC.Validation.Exceptions
{
    internal class CertificateException : DgcException
    {
        public CertificateException()
        {
        }

        public CertificateException(string message) : base(message)
        {
        }

        public CertificateException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor, used when the exception is rebuilt from SerializationInfo.
        /// </summary>
        protected CertificateException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
