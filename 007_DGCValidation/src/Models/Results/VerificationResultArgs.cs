using DGC.Contract.Model;

namespace DGC.Validation.Models.Results
{
    public class VerificationResultArgs
    {
        /// <summary>
        /// Only Success counts as success; every other status is a failure.
        /// </summary>
        public bool Success => Status == VerificationStatus.Success;
        public VerificationStatus Status { get; }

        public VerificationResultArgs(VerificationStatus status)
        {
            Status = status;
        }
    }
}
