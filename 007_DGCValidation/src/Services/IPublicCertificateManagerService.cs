/*
 * Asynchronous TrustList lookups: every entry, optionally filtered by a predicate, or one
 * country's entries chosen by key id, certificate type or predicate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DGC.Contract.Model;

namespace DGC.Validation.Services
{
    public interface IPublicCertificateManagerService
    {
        Task<IEnumerable<TrustList>> GetAllCertificatesAsync(Func<TrustList, bool> selector = null);
        /// <summary>
        /// This overload returns one entry; the other three return sequences.
        /// </summary>
        Task<TrustList> GetAsync(string country, string kid);
        Task<IEnumerable<TrustList>> GetAsync(string country, CertificateType certType);
        Task<IEnumerable<TrustList>> GetAsync(string country, Func<TrustList, bool> selector);
    }
}
