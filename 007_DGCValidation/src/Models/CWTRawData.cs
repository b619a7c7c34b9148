/*
 * Holds the undecoded CWT bytes that CWT.Create parses.
 */
namespace DGC.Validation.Models
{
    public class CWTRawData
    {
        public byte[] Data { get; }

        public CWTRawData(byte[] data) => Data = data;
    }
}
