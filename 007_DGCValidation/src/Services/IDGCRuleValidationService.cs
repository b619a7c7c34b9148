/*
 * Asynchronously checks a DGC against a country string, giving a RulesValidationResult.
 */
using System.Threading.Tasks;
using DGC.Contract.Model;

namespace DGC.Validation.Services
{
    public interface IDGCRuleValidationService
    {
        Task<RulesValidationResult> IsDGCValidAsync(string country, Models.DGC dgc);
    }
}
