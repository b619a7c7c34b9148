/*
 * Memoizes parsed X.509 certificates and their public keys per TrustList entry so repeated
 * signature checks skip reparsing. GetPublicKey goes through GetCertificate, so a key is cached
 * only after its certificate; Clear empties both maps together.
 */
using System.Collections.Generic;
using DGC.Contract.Model;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;

namespace DGC.Validation.Services
{
    internal class CertificateCache
    {
        Dictionary<TrustList, X509Certificate> cacheCert = new Dictionary<TrustList, X509Certificate>();
        Dictionary<TrustList, AsymmetricKeyParameter> cachePK = new Dictionary<TrustList, AsymmetricKeyParameter>();
        X509CertificateParser parser = new X509CertificateParser();

        /// <summary>
        /// A parse failure throws and caches nothing, so the next call for that entry tries again.
        /// </summary>
        public X509Certificate GetCertificate(TrustList t)
        {
            if (!cacheCert.ContainsKey(t))
                cacheCert.Add(t, parser.ReadCertificate(t.GetRawDataAsByteArray()));

            return cacheCert[t];
        }

        public AsymmetricKeyParameter GetPublicKey(TrustList t)
        {
            var cert = GetCertificate(t);
            if (!cachePK.ContainsKey(t))
                cachePK.Add(t, cert.GetPublicKey());
            return cachePK[t];
        }

        public void Clear()
        {
            cacheCert.Clear();
            cachePK.Clear();
        }

    }
}
