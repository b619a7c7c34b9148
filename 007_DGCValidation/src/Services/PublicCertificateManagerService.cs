/*
 * Reads trust list entries through the IDGCDataProvider that the Shiny container resolves at
 * construction, and filters them in memory with caller predicates. The GetAsync overloads query a
 * single country, while GetAllCertificatesAsync walks every onboarded country.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DGC.Contract;
using DGC.Contract.Model;
using Shiny;

namespace DGC.Validation.Services
{
    internal class PublicCertificateManagerService : IPublicCertificateManagerService
    {
        IDGCDataProvider dataProvider { get; }

        public PublicCertificateManagerService()
        {
            dataProvider = ShinyHost.Resolve<IDGCDataProvider>();
        }

        public async Task<IEnumerable<TrustList>> GetAllCertificatesAsync(Func<TrustList, bool> selector = null)
        {
            // A null selector keeps everything; countries are fetched one after another and
            // concatenated before filtering.
            if (selector == null) selector = t => true;
            List<string> allCountries = await dataProvider.GetOnboardedCountriesAsync();
            List<TrustList> trustList = new List<TrustList>();

            foreach (var country in allCountries)
            {
                var countryTrustList = await dataProvider.GetTrustListsForCountryAsync(country);
                trustList.AddRange(countryTrustList);
            }
            trustList = trustList.Where(selector).ToList();
            return trustList;
        }

        public async Task<TrustList> GetAsync(string country, string kid)
        {
            var r = await GetAsync(country, tl => { return tl.Kid == kid; });
            // Gives the first entry whose Kid matches, or null when none does.
            return r.FirstOrDefault();
        }

        public async Task<IEnumerable<TrustList>> GetAsync(string country, CertificateType certType)
        {
            var result = await GetAsync(country, tl => { return tl.CertificateType == certType; });
            return result;
        }

        /// <summary>
        /// Where plus ToList builds a new list, so no match gives an empty list rather than null.
        /// </summary>
        public async Task<IEnumerable<TrustList>> GetAsync(string country, Func<TrustList, bool> selector)
        {
            var trustList = await dataProvider.GetTrustListsForCountryAsync(country);
            var filteredTrustList = trustList.Where(selector).ToList();
            return filteredTrustList;
        }
    }
}
