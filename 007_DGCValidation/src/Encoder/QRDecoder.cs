using System.IO;
using System.IO.Compression;
using DGC.Contract.Model;
using DGC.Validation.Models;
using SimpleBase;

namespace DGC.Validation.Encoder
{
    public static class QRDecoder
    {
        /// <summary>
        /// Base45-decodes the code's data and inflates it when it starts with a zlib header (0x78).
        /// </summary>
        public static COSERawData Decode(QRCode code)
        {
            var data = Base45.Default.Decode(code.Data);
            if (data.Length > 0 && data[0] == 0x78)
            {
                using var output = new MemoryStream();
                using (var zlib = new ZLibStream(new MemoryStream(data), CompressionMode.Decompress))
                    zlib.CopyTo(output);
                data = output.ToArray();
            }
            return new COSERawData(data);
        }
    }
}
