/*
 * Exception that carries a VerificationStatus. DGCVerifier.Verify throws it with DGCFormatError,
 * InvalidSignature, CertificateNotMatched or CertificatesNotStored to say which verification step
 * failed.
 */
using System;
using DGC.Contract.Model;

namespace DGC.Validation.Exceptions
{
    public class VerificationException : DgcException
    {
        public VerificationStatus Status { get; }
        /// <summary>
        /// Without a message, the base Exception supplies its default message text.
        /// </summary>
        public VerificationException(VerificationStatus status)
        {
            Status = status;
        }
        
        public VerificationException(VerificationStatus status, string message) : base(message)
        {
            Status = status;
        }

        public VerificationException(VerificationStatus status, string message, Exception innerException) : base(message, innerException)
        {
            Status = status;
        }
    }
}
