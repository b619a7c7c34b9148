using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Math;

namespace DGC.Validation.Models
{
    public static class SignatureConverter
    {
        /// <summary>
        /// COSE carries an ECDSA signature as r and s, each half of the bytes; BouncyCastle
        /// verifies the DER sequence of the two integers.
        /// </summary>
        public static byte[] ConvertToDer(byte[] signature)
        {
            var half = signature.Length / 2;
            var r = new BigInteger(1, signature, 0, half);
            var s = new BigInteger(1, signature, half, half);
            return new DerSequence(new DerInteger(r), new DerInteger(s)).GetDerEncoded();
        }
    }
}
