using System;
using DGC.Contract.Model;

namespace DGC.Validation.Exceptions
{
    /// <summary>
    /// Status tells callers which validation step failed. DGCValidator throws it with
    /// NotPerformed when verification failed.
    /// </summary>
    public class ValidationException : DgcException
    {
        public ValidationStatus Status { get; }
        public ValidationException(ValidationStatus status)
        {
            Status = status;
        }
        
        public ValidationException(ValidationStatus status, string message) : base(message)
        {
            Status = status;
        }

        public ValidationException(ValidationStatus status, string message, Exception innerException) : base(message, innerException)
        {
            Status = status;
        }
    }
}
