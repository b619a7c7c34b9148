/*
 * Runs business-rule validation only after signature verification has succeeded. Validate throws
 * ValidationException when the verification result is not Success. Otherwise it asks the injected
 * IDGCRuleValidationService and wraps the result, with a status of Success only when IsPassed is
 * true.
 */
using System.Threading.Tasks;
using DGC.Validation.Exceptions;
using DGC.Validation.Models.Results;
using DGC.Contract;
using DGC.Contract.Model;
using DGC.Validation.Services;

namespace DGC.Validation.Models.Validation
{
    public class DGCValidator
    {
        private IDGCRuleValidationService validationService;

        public DGCValidator(IDGCRuleValidationService validationService)
        {
            this.validationService = validationService;
        }

        public async Task<ValidationResultArgs> Validate(
            string country, VerificationResultArgs verification, DGC dgc)
        {
            if (!verification.Success)
                throw new ValidationException(ValidationStatus.NotPerformed);

            // country selects which stored rule set is checked.
            var ruleCheckResult = await validationService.IsDGCValidAsync(country, dgc);

            // Rule failures are also reported as NotPerformed; the individual outcomes
            // are in RulesResult.
            var status = ruleCheckResult.IsPassed ? ValidationStatus.Success : ValidationStatus.NotPerformed;
            var result = new ValidationResultArgs(status, ruleCheckResult);

            return result;
        }
    }
}
