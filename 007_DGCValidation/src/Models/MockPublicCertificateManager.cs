/*
 * In-memory IPublicCertificateManagerService holding one TrustList entry, built in the constructor
 * with country "RS" and a base64 certificate. Every lookup filters that list with LINQ and returns
 * a completed task. The Where results are lazy, so they reflect the list when they are enumerated,
 * not when the call was made. Several overloads accept a kid or certificate type but filter only
 * by country, so their results can differ from the explicit interface lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DGC.Validation.Services;
using DGC.Contract.Model;

namespace DGC.Validation.Models
{
    internal class MockPublicCertificateManager:IPublicCertificateManagerService
    {
        /// <summary>
        /// Marked async with no await, so it completes synchronously and returns the list itself
        /// rather than a copy.
        /// </summary>
        public async Task<IEnumerable<TrustList>> GetAllCertificatesAsync()
        {
            return _certificates;
        }

        /// <summary>
        /// Initialized before the constructor body runs, so the Add in the constructor always has a
        /// list to add to.
        /// </summary>
        private readonly List<TrustList> _certificates = new List<TrustList>();
        public MockPublicCertificateManager()
        {
            var cert =
                "MIIFgDCCA2igAwIBAgIUFai47VJRfGRW/5xVZggeYT3yKLkwDQYJKoZIhvcNAQENBQAweDELMAkGA1UEBhM\r\nCTkwxEzARBgNVBAgTCkdlbGRlcmxhbmQxDzANBgNVBAcTBkFybmhlbTEMMAoGA1UEChMDQUVUMRQwEgYDVQQL\r\nEwtEZXZlbG9wbWVudDEfMB0GA1UEAxMWQUVUIENJRCBUZXN0IFVzciBDQSBHMTAeFw0yMTAyMTExMjA4MjFaF\r\nw0yNDAyMTExMjA4MjFaME4xCzAJBgNVBAYTAk5MMQwwCgYDVQQKEwNBRVQxFDASBgNVBAsTC0RldmVsb3BtZW\r\n50MRswGQYDVQQDExJtYWd1MjAyMTAyMTEwMi1BUFAwggEiMA0GCSqGSIb3DQEBAQUAA4IBDwAwggEKAoIBAQC\r\nAQbChBjiIlybCmQSWt6MjqN9AAQMJ7a16oPcA+b8UVTwNUi9KOAGQc7CzH/n3vF5u+eBghSIwzHHGxHSJFEjg\r\ntnkJAM95DMyEYC4Tm5XjcmMOIcZc99LzXYDEHFwgZRGGDkzenzmCOtvCcQ3/QJqwf3ojAXW4XzjOqZ4/HmF6i\r\neSWSyLr/g3eGR7pjcylpartWGORSqXzA6Iueueifqt9OGjGcTFNaY/xpOCnNVTOnfUztogVh1vT7cnbf6x2zP\r\nglyn3fdpv7waCiGMcN7V4AGaV4TtXhuyvcatX1qMB28jlGEIxUR0Dn9v/d3hI2G4JdXhkitI1WN3qwii/T9mX\r\nHAgMBAAGjggEqMIIBJjAOBgNVHQ8BAf8EBAMCBeAwDAYDVR0TAQH/BAIwADB4BggrBgEFBQcBAQRsMGowKwYI\r\nKwYBBQUHMAGGH2h0dHBzOi8vc2VydmljZS5jaWQtZGV2LmV1L29jc3AwOwYIKwYBBQUHMAKGL2h0dHBzOi8vc\r\n2VydmljZS5jaWQtZGV2LmV1L29jc3AvY2lkYWMvdXNyY2EucDdiMB8GA1UdIwQYMBaAFO78NbiCPCML9lqt/H\r\nDGilY1qhIqMDcGA1UdHwQwMC4wLKAqoCiGJmh0dHBzOi8vc2VydmljZS5jaWQtZGV2LmV1L2NybC91c3IuY3J\r\nsMB0GA1UdDgQWBBTCUQN7dZP2LpaFEprVnvEl9XdBETATBgNVHSUEDDAKBggrBgEFBQcDAjANBgkqhkiG9w0B\r\nAQ0FAAOCAgEALNK95oFOMDJxXwu4WRniIkNOBM4mckVi7geGR1Z07OVupaVkzCD9qcJrTrk35VrFPFV94Hxlx\r\nC89lQXZZWsoQVEynfuEM+MC0Vm08FXxCl5gd7PPU9OCarDEBoltVIG0kwkIDLSmlTX1uTvzQDe5Tbt4u6LlDs\r\nYLknGUrF4G95pb7N66jGIIDsdDxdtQNfqySsjOpzy4JaElu/11EdjpDFWCi6hypfC9SjqomAvdLTAUcPozGku\r\nKUTgtSJxxSk59MP4DuqEWVyG+1zHs2nhTTE194NelJ9CA/W52wAivw+YOhusH6w35nbloAytXyCE+0EGpJlD1\r\nUJe8mNJPfZ4G1Y0bJwk4MZGZzRm0LnrNHHBQWWaGdC3wXwRj5CzJD+nf+bpxoXObX2lioTJ2avg+2nTEbbrqv\r\nCUfMSoMy5FolKK/6GRnkY1NggCJVRqlGi3UfJLZhe+8xo/9vwviuJqM9ULz80+kJPof4MyffnUwXIBJlHFFMa\r\nSUqSH1KKdoSxorBzY/2eEk43w/4vz4OjlQmR8XKaXqWnbTjqTJahgKf74U47KtsEBBdQifD067E9e3I7nwyFJ\r\n7R/YAb5EaiNMRwic6qkdSWdHRwQplN9eIsv8XnvbEjSkZn/DCe1NwQ1HABhVTDa09lBJm0/JtTxXmyWFgnqrh\r\ncw6m2mysvZBGuFQ=";

            // DGCVerifier matches certificates by Kid, so only a COSE key id equal to this Kid
            // string finds this entry.
            _certificates.Add(new TrustList{Country = "RS", RawData = cert, Kid = "fake"});
        }

        /// <summary>
        /// Ignores kid and returns every entry for the country; this overload is reached when
        /// called on the class type itself.
        /// </summary>
        public async Task<IEnumerable<TrustList>> GetAsync(string country, string kid = null)
        {
            var res = _certificates
                .Where(x => x.Country == country);

            return res;
        }

        /// <summary>
        /// Explicit interface member: calls through IPublicCertificateManagerService land here and
        /// filter by both country and kid, giving null when nothing matches.
        /// </summary>
        Task<TrustList> IPublicCertificateManagerService.GetAsync(string country, string kid)
        {
            var res = _certificates
                .FirstOrDefault(x => x.Country == country && x.Kid == kid);

            return Task.FromResult(res);
        }

        /// <summary>
        /// certType is not used, so for RS every certificate type returns the same one-item
        /// sequence.
        /// </summary>
        public Task<IEnumerable<TrustList>> GetAsync(string country, CertificateType certType)
        {
            var res = _certificates
                .Where(x => x.Country == country);

            return Task.FromResult(res);
        }

        public Task<IEnumerable<TrustList>> GetAsync(Func<TrustList, bool> selector)
        {
            var res = _certificates
                .Where(selector);

            return Task.FromResult(res);
        }

        /// <summary>
        /// A null selector returns the whole list uncopied; otherwise the result is a lazy filtered
        /// view.
        /// </summary>
        public Task<IEnumerable<TrustList>> GetAllCertificatesAsync(Func<TrustList, bool> selector = null)
        {
            var res = selector == null
                ? (IEnumerable<TrustList>) _certificates
                : _certificates.Where(selector);

            return Task.FromResult(res);
        }

        /// <summary>
        /// The country filter runs first, so the selector only sees entries for that country.
        /// </summary>
        public Task<IEnumerable<TrustList>> GetAsync(string country, Func<TrustList, bool> selector)
        {
            var res = _certificates
                .Where(x => x.Country == country)
                .Where(selector);

            return Task.FromResult(res);
        }
    }
}
