/*
 * Takes a scanned QRCode through the decoding and checking pipeline. QRDecoder.Decode gives raw
 * bytes, COSE_Sign1.Create parses the COSE message, DGC.Create reads the certificate from its CWT,
 * DGCVerifier checks the signature and DGCValidator applies business rules for a country. Each
 * public method stops at a different stage and turns failures into status values or null instead
 * of exceptions, while ExtractToJSON dumps the parsed structure without checks.
 */
using System;
using System.Threading.Tasks;
using DGC.Contract.Model;
using DGC.Validation.Encoder;
using DGC.Validation.Exceptions;
using DGC.Validation.Models;
using DGC.Validation.Models.Results;
using DGC.Validation.Models.Validation;
#pragma warning disable 0612

namespace DGC.Validation.Services
{
    public class DGCService
    {
        /// <summary>
        /// Success means only that the COSE parsed and the certificate content could be read; the
        /// signature is not checked here. Any failure, including a null code or an exception,
        /// yields Other.
        /// </summary>
        public static VerificationStatus IsDGC(QRCode code)
        {
            try
            {
                if (code is null)
                    return VerificationStatus.Other;
                //Extract COSE from QRCode
                var status = extractCOSE(code, out var cose);
                if (status != COSEStatus.Success)
                    return VerificationStatus.Other;
                //Extract DGC from COSE
                var result = GetContent(code);
                //Verify the DGC content could be read
                if (result is null)
                    throw new DgcException();
            }
            catch (Exception e)
            {
                return VerificationStatus.Other;
            }
            return VerificationStatus.Success;
        }

        /// <summary>
        /// Returns null rather than throwing when the code is null, the COSE cannot be parsed or
        /// DGC.Create returns null.
        /// </summary>
        public static DGCJson GetContent(QRCode code)
        {
            if (code is null) return null;
            // Extract COSE from QR Code
            var result = extractCOSE(code, out var cose);
            if (result != COSEStatus.Success)
            {
                return null;
            }

            // Get Body (API Object Content)
            var dgc = DGC.Validation.Models.DGC.Create(cose.Cwt);
            if (dgc == null)
                return null;
            var content = dgc.Source;
            return content;
        }


        /// <summary>
        /// Each stage has its own pair of statuses: bad input or COSE gives Other/Other, unreadable
        /// content gives DGCFormatError, and a failed signature check gives its status with
        /// validation NotPerformed. Only a verified certificate reaches rule validation for
        /// validateForCountry.
        /// </summary>
        public async static Task<ValidationResult> VerifyAndValidate(QRCode code, string validateForCountry)
        {
            if (code is null)
            {
                return new ValidationResult(VerificationStatus.Other, ValidationStatus.Other, null, "Invalid QR code");
            }

            var extractCOSEStatus = Services.DGCService.extractCOSE(code, out var cose);
            if (extractCOSEStatus != COSEStatus.Success)
            {
                return new ValidationResult(VerificationStatus.Other, ValidationStatus.Other, null, "Unable to extract COSE");
            }
            var dgc = DGC.Validation.Models.DGC.Create(cose.Cwt);
            if (dgc == null)
            { 
                return new ValidationResult(VerificationStatus.DGCFormatError, ValidationStatus.Other, null, "");
            }
            var data = dgc.Source;
            var verification = await verify(cose);
            if (!verification.Success)
            {
                return new ValidationResult(verification.Status, ValidationStatus.NotPerformed, null, null); 
            }
            var validation = await validate(validateForCountry, verification, dgc);
            var result = new ValidationResult(verification.Status, validation.Status, validation.RulesResult, null);
            return result;

        }

        public static string ExtractToJSON(QRCode code)
        {
            try
            {
                if (code is null) return null;
                // The extraction status is not looked at; when parsing fails cose stays null,
                // ToJSON throws and the catch returns null.
                var extractCOSEStatus = Services.DGCService.extractCOSE(code, out var cose);
                var cwtJSON = cose.ToJSON();
                return cwtJSON;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// cose starts as null, so it is null on every failure path. A CoseException passes its own
        /// status through, and any other error, such as a QR decoding or CBOR failure, becomes
        /// InvalidObject.
        /// </summary>
        static COSEStatus extractCOSE(QRCode code, out COSE_Sign1 cose)
        {
            cose = null;
            try
            {
                COSERawData rawData = QRDecoder.Decode(code);  //1. decode QR code content
                cose = COSE_Sign1.Create(rawData);             //2. check COSE Structure
                return COSEStatus.Success;
            }
            catch (CoseException e)
            {
                return e.Status;
            }
            catch (Exception)
            {
                return COSEStatus.InvalidObject;
            }
        }

        /// <summary>
        /// A VerificationException keeps its status, and any other exception becomes Other, so
        /// callers get a result instead of a throw.
        /// </summary>
        async static Task<VerificationResultArgs> verify(COSE_Sign1 cose)
        {
            try
            {
                var result = await DGCVerifier.Verify(cose);        //3. Check signature
                return result;
            }
            catch (VerificationException e)
            {
                return new VerificationResultArgs(e.Status);
            }
            catch (Exception e)
            {
                return new VerificationResultArgs(VerificationStatus.Other);
            }
        }

        /// <summary>
        /// Builds a new DGCValidator per call around the shared rule validation service from
        /// ServiceManager; exceptions map to a status with no rule results.
        /// </summary>
        async static Task<DGC.Validation.Models.Results.ValidationResultArgs> validate(string validateForCountry, VerificationResultArgs verification, DGC.Validation.Models.DGC dgc)
        {
            try
            {
                var validator = new DGCValidator(ServiceManager.ValidationService);
                var result = await validator.Validate(validateForCountry, verification, dgc);
                return result;
            }
            catch (ValidationException e)
            {
                return new ValidationResultArgs(e.Status,null);
            }
            catch (Exception e)
            {
                return new ValidationResultArgs(ValidationStatus.Other,null);
            }

        }

    }
}
