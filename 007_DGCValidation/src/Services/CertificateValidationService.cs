/*
 * Checks the signatures of trust list certificates against each other with BouncyCastle.
 * IsTrustListSignatureValid classifies each entry by type and tests it through IsCertificateValid,
 * which reads parsed certificates and keys from one static CertificateCache. That cache is cleared
 * at the start of every batch. The IsSignedBy overloads parse afresh without the cache and also
 * serve CMS rule checking.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Org.BouncyCastle.X509;
using DGC.Contract.Model;

namespace DGC.Validation.Services
{
    public class CertificateValidationService
    {
        static readonly CertificateCache cache = new CertificateCache();

        /// <summary>
        /// Returns one result per input entry in input order; errorMessage is empty on success and
        /// null for types that are not checked.
        /// </summary>
        public static IEnumerable<TrustListSignatureTestResult> IsTrustListSignatureValid(TrustList[] countryCertificates)
        {
            cache.Clear();
            // Only CSCA entries from the same array serve as roots, so a DS entry whose CSCA is
            // missing from the array fails.
            var cscaRoots = countryCertificates.Where(x => x.CertificateType == CertificateType.CSCA).ToList();

            var results = new List<TrustListSignatureTestResult>(countryCertificates.Length);
            foreach (var cert in countryCertificates)
            {
                bool isValid = false;
                string errorMessage = null;

                switch (cert.CertificateType)
                {
                    case CertificateType.CSCA:
                        isValid = IsCertificateValid(cert, cert); // Must be signed with itself
                        errorMessage = isValid ? "" : $"CSCA not signed with itself";
                        break;
                    // DSC and UPLOAD entries pass if self-signed, otherwise if any CSCA in the
                    // array signed them; the first root that verifies ends the search.
                    case CertificateType.DSC:
                    case CertificateType.UPLOAD:
                        isValid = IsCertificateValid(cert, cert); 
                        if (!isValid)
                        {
                            // if not signed with itself, check if valid to csca
                            foreach (var csca in cscaRoots)
                                if (IsCertificateValid(cert, csca))
                                {
                                    isValid = true;
                                    break;
                                }
                        }
                        errorMessage = isValid ? "" : $"{cert.CertificateType} not signed by itself nor by CSCA";
                        break;
                    case CertificateType.DS:
                        foreach (var csca in cscaRoots)
                            if (IsCertificateValid(cert, csca))
                            {
                                isValid = true;
                                break;
                            }
                        errorMessage = isValid ? "" : "DSC not signed with CSCA";
                        break;
                    // These types get no check and are reported as invalid with a null message.
                    case CertificateType.BACKEND:
                    case CertificateType.NONE:
                        break;
                    default:
                        break;
                }

                var validatorResult = new TrustListSignatureTestResult(isValid, cert, errorMessage);
                results.Add(validatorResult);
            }
            return results;
        }

        /// <summary>
        /// Any exception is reported as false rather than thrown, whether it comes from parsing
        /// either certificate or from Verify when the signature does not match the root's key.
        /// </summary>
        static bool IsCertificateValid(TrustList cert, TrustList root)
        {
            try
            {
                var c = cache.GetCertificate(cert);
                var r = cache.GetCertificate(root);
                var p = cache.GetPublicKey(root);
                c.Verify(p);
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Tries each root in turn and returns true at the first one that verifies. A root that
        /// fails to parse is skipped, a certificate that fails to parse makes every root fail, and
        /// an empty roots list gives false.
        /// </summary>
        public static bool IsSignedBy(TrustList cert, params TrustList[] roots)
        {
            foreach (var root in roots)
            {
                try
                {
                    var parser = new X509CertificateParser();
                    var certificate = parser.ReadCertificate(cert.GetRawDataAsByteArray());
                    var root509 = parser.ReadCertificate(root.GetRawDataAsByteArray());
                    if (IsSignedBy(certificate, new[] { root509 })) return true;
                }
                catch (Exception ex)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Verify throws when the signature does not match, so the loop moves on to the next root.
        /// True means the certificate's signature verifies under some root's public key; validity
        /// dates are not checked.
        /// </summary>
        public static bool IsSignedBy(X509Certificate cert, params X509Certificate[] roots)
        {
            foreach (var root in roots)
            {
                try
                {
                    var signee = cert;
                    var signer = root;
                    var publicKey = signer.GetPublicKey();
                    signee.Verify(publicKey);
                    return true;
                }
                catch (Exception ex)
                {
                    continue;
                }
            }
            return false;
        }
    }
}
