/*
 * Carries the parts of a COSE_Sign1 message that COSESignatureValidator needs; DGCVerifier gets
 * them from COSE_Sign1.GetParameters.
 */
using PeterO.Cbor;

namespace DGC.Validation.Models
{
    public class COSESignatureParameters
    {
        /// <summary>
        /// Raw protected-header bytes, placed unchanged into the structure the signature covers.
        /// The decoded ProtectedParameters map is read only for the algorithm under key 1.
        /// </summary>
        public byte[] ProtectedParametersArray { get; }
        public CBORObject ProtectedParameters { get; }
        public byte[] Content { get; }
        public byte[] Signature { get; }

        public COSESignatureParameters(
            byte[] protectedParametersArray, CBORObject protectedParameters, byte[] content, byte[] signature)
        {
            ProtectedParametersArray = protectedParametersArray;
            ProtectedParameters = protectedParameters;
            Content = content;
            Signature = signature;
        }
    }
}
