/*
 * Maps COSE algorithm ids to BouncyCastle signer names and answers whether an id is supported or
 * is ECDSA. The static constructor builds both lookup tables once from the enum, so the supported
 * set is exactly the enum members.
 */
using System.Collections.Generic;
using System.Linq;

namespace DGC.Validation.Models
{
    public class SignatureAlgorithmManager
    {
        /// <summary>
        /// The values are the registered COSE algorithm identifiers, so a header alg of -7 maps to
        /// ES256.
        /// </summary>
        public enum SignatureAlgorithm
        {
            ES256 = -7,
            ES384 = -35,
            ES512 = -36,
            PS256 = -37,
            PS384 = -38,
            PS512 = -39
        }

        private static Dictionary<int, SignatureAlgorithm> algorithms;
        private static Dictionary<SignatureAlgorithm, string> algorithmNames;

        static SignatureAlgorithmManager()
        {
            // Adding an enum member without a matching algorithmNames entry would make GetName
            // throw KeyNotFoundException for that id.
            var algKeys = System.Enum.GetValues(typeof(SignatureAlgorithm)).Cast<int>();
            algorithms = algKeys.ToDictionary(x => x, y => (SignatureAlgorithm) y);
            algorithmNames = new Dictionary<SignatureAlgorithm, string>
            {
                { SignatureAlgorithm.ES256, "SHA256withECDSA" },
                { SignatureAlgorithm.ES384, "SHA384withECDSA" },
                { SignatureAlgorithm.ES512, "SHA512withECDSA" },
                { SignatureAlgorithm.PS256, "SHA256withRSA/PSS" },
                { SignatureAlgorithm.PS384, "SHA384withRSA/PSS" },
                { SignatureAlgorithm.PS512, "SHA512withRSA/PSS" }
            };
        }

        public static bool IsAlgorithmSupported(int algorithmId)
        {
            return algorithms.ContainsKey(algorithmId);
        }

        /// <summary>
        /// True only for -7, -35 and -36; the PS ids and unknown ids give false.
        /// </summary>
        public static bool IsECDSA(int algorithmId)
        {
            return algorithmId switch
            {
                (int) SignatureAlgorithm.ES256 => true,
                (int) SignatureAlgorithm.ES384 => true,
                (int) SignatureAlgorithm.ES512 => true,
                _ => false
            };
        }

        /// <summary>
        /// Returns null for unknown ids. For example, -37 gives SHA256withRSA/PSS and -8 gives
        /// null.
        /// </summary>
        public static string GetName(int algorithmValue)
        {
            string name = null;
            if (!algorithms.ContainsKey(algorithmValue))
                return name;

            name = algorithmNames[(SignatureAlgorithm) algorithmValue];
            return name;
        }
    }
}
