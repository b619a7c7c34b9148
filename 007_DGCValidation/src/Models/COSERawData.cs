/*
 * Wraps the byte array that QRDecoder.Decode yields for COSE_Sign1.Create.
 */
namespace DGC.Validation.Models
{
    public class COSERawData
    {
        public COSERawData(byte[] data)  => Data = data;
        public byte[] Data { get; }
    }
}
