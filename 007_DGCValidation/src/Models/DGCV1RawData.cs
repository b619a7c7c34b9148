/*
 * Holds the re-encoded health certificate bytes that DGC.Create decodes.
 */
namespace DGC.Validation.Models
{
    public class DGCV1RawData
    {
        public byte[] Data { get; }

        public DGCV1RawData(byte[] data) => Data = data;
    }
}
