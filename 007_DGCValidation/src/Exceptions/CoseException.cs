/*
 * Exception that carries a COSEStatus. COSESignatureValidator throws it with
 * InvalidSignatureAlgorithm when the signature algorithm is not supported.
 */
using System;
using DGC.Validation.Models.Results;

namespace DGC.Validation.Exceptions
{
    public class CoseException : Exception
    {
        /// <summary>
        /// Every constructor sets this, so callers can branch on the kind of failure without
        /// parsing the message.
        /// </summary>
        public COSEStatus Status { get; }
        public CoseException(COSEStatus status)
        {
            Status = status;
        }

        public CoseException(COSEStatus status, string message) : base(message)
        {
            Status = status;
        }

        public CoseException(COSEStatus status, string message, Exception innerException) : base(message, innerException)
        {
            Status = status;
        }
    }
}
