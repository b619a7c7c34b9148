/*
 * Implements IDGCValidation by passing each call straight to the static DGCService or
 * CertificateValidationService and returning their result unchanged, with no state or logic of its
 * own.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DGC.Contract;
using DGC.Contract.Model;
using DGC.Validation.Services;

namespace DGC.Services
{
    public class DGCValidationService : IDGCValidation
    {
        public DGCJson GetContent(QRCode code)
        {
            var result = DGCService.GetContent(code);
            return result;
        }

        public VerificationStatus IsDGC(QRCode qr)
        {
            var result = DGCService.IsDGC(qr);
            return result;
        }

        public async Task<ValidationResult> VerifyAndValidateAsync(QRCode code, string rulesCountry)
        {
            // Awaiting here exposes the static verification through the interface's asynchronous
            // method.
            var result = await DGCService.VerifyAndValidate(code, rulesCountry);
            return result;
        }

        public string ExtractToJSON(QRCode code)
        {
            var result = DGCService.ExtractToJSON(code);
            return result;
        }

        public IEnumerable<TrustListSignatureTestResult> IsTrustListSignatureValid(TrustList[] countryCertificates)
        {
            return CertificateValidationService.IsTrustListSignatureValid(countryCertificates);
        }
    }
}
