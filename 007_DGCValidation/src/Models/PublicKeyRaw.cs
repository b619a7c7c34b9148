/*
 * Wraps certificate bytes that COSESignatureValidator parses as X.509 to get the verifying key.
 */
namespace DGC.Validation.Models
{
    public class PublicKeyRaw
    {
        public byte[] Data { get; set; }
    }
}
