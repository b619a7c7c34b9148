/*
 * Verifies the signature of a COSE_Sign1 health certificate. Verify takes the key id and the
 * issuing country from the message and loads that country's DSC certificates through
 * ServiceManager.CertificateManager. It picks the certificate whose Kid matches and checks the
 * signature with COSESignatureValidator. Every failure throws VerificationException with a status;
 * success returns a Success result.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DGC.Validation.Exceptions;
using DGC.Validation.Models.Results;
using DGC.Contract.Model;
using DGC.Validation.Services;
using Shiny;

namespace DGC.Validation.Models
{
    internal class DGCVerifier
    {
        public static async Task<VerificationResultArgs> Verify(COSE_Sign1 cose)
        {
            // Get needed data
            var cwt = cose.Cwt;
            var kid = cose.KId;
            var country = cwt.Issuer;

            if(kid == null || country == null)
                throw new VerificationException(VerificationStatus.DGCFormatError, "KId or country are missing from DGC.");

            var expiration = cwt.Expiration;
            var issuedTime = cwt.IssuedAt;
            var coseParams = cose.GetParameters();

            // Verificaion steps
            // 1.Signature verification
            var signature = new COSESignatureValidator();
            var certificates = await ServiceManager.CertificateManager
                .GetAsync(country, CertificateType.DSC);

            // The Kid comparison is exact string equality, and the first match wins if several
            // entries share a kid.
            var certificate = certificates.FirstOrDefault(x => x.Kid == kid);
            if (certificate != null)
            {
                var cert = certificate.GetRawDataAsByteArray();
                var publicKey = new PublicKeyRaw { Data = cert };
                // An unsupported algorithm surfaces here as CoseException, not
                // VerificationException.
                var valid = signature.IsSignatureValid(coseParams, publicKey);
                if (!valid)
                    throw new VerificationException(VerificationStatus.InvalidSignature);
            }
            else
            {
                // Tells apart a country that has certificates but none for this kid from a country
                // with no stored certificates.
                if (certificates.Any())
                    throw new VerificationException(VerificationStatus.CertificateNotMatched);
                
                throw new VerificationException(VerificationStatus.CertificatesNotStored);
            }

            var result = new VerificationResultArgs(VerificationStatus.Success);
            return result;
        }
    }
}
