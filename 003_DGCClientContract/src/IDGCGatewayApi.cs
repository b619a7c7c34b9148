/*
 * Declares a Refit client for a gateway's HTTP GET endpoints: rules by country, value sets, trust
 * lists and the country list. Refit generates the implementation and fills each route placeholder
 * from the parameter with the same name.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DGC.Contract.Model;
using Refit;

namespace DGC.Client.Contract
{
    public interface IDGCGatewayApi
    {
        /// <summary>
        /// The result is keyed by string, and each key maps to a list of rules.
        /// </summary>
        [Get("/rules/{country}")]
        Task<Dictionary<string, List<ValidationRule>>> GetValidationRulesByCountryAsync(string country,
            CancellationToken cancellationToken);

        [Get("/valuesets")]
        Task<IReadOnlyList<string>> GetValueSetsAsync(CancellationToken cancellationToken);

        [Get("/valuesets/{id}")]
        Task<ValueSet> GetValueSetByIdAsync(string id, CancellationToken cancellationToken);

        [Get("/trustList")]
        Task<IReadOnlyList<TrustList>> GetTrustsListsAsync(CancellationToken cancellationToken);

        /// <summary>
        /// The trust-list calls narrow one resource in steps: all lists, then by type, then by type
        /// and country.
        /// </summary>
        [Get("/trustList/{certificateType}")]
        Task<IReadOnlyList<TrustList>> GetTrustsListsByTypeAsync(string certificateType,
            CancellationToken cancellationToken);

        [Get("/trustList/{certificateType}/{country}")]
        Task<IReadOnlyList<TrustList>> GetTrustsListsByTypeAndCountryAsync(string certificateType,
            string country,
            CancellationToken cancellationToken);

        [Get("/countrylist")]
        Task<IReadOnlyList<string>> GetCountryListAsync(CancellationToken cancellationToken);
    }
}
