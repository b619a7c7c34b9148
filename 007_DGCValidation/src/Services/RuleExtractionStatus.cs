/*
 * Outcome codes for extracting a rule: Success or one of five failures.
 */
namespace DGC.Validation.Services
{
    public enum RuleExtractionStatus
    {
        Success,
        RuleNotYetEffective,
        RuleExpired,
        InvalidSignature,
        InvalidCMS,
        InvalidJSON
    }
}
