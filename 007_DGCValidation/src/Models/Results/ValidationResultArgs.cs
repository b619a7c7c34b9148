/*
 * Result of rule validation, pairing the overall ValidationStatus with the per-rule outcomes.
 * DGCValidator sets Status to Success only when the rule result reports IsPassed.
 */
using DGC.Contract.Model;

namespace DGC.Validation.Models.Results
{
    public class ValidationResultArgs
    {
        public ValidationStatus Status { get; set; }
        public RulesValidationResult RulesResult { get; }

        public ValidationResultArgs(ValidationStatus status, RulesValidationResult rulesResult)
        {
            Status = status;
            RulesResult = rulesResult;
        }
    }
}
