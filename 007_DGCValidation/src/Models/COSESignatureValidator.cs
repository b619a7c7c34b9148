/*
 * Checks a COSE_Sign1 signature against a public key taken from an X.509 certificate.
 * IsSignatureValid rebuilds the bytes that were signed and reads the algorithm id from the
 * protected header. It then asks SignatureAlgorithmManager whether that id is supported and which
 * BouncyCastle signer name to use. ECDSA signatures are reshaped for the signer before
 * verification. A missing signature or algorithm returns false, while an unsupported algorithm
 * throws CoseException.
 */
using System;
using DGC.Validation.Exceptions;
using DGC.Validation.Models.Results;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using PeterO.Cbor;

namespace DGC.Validation.Models
{
    public class COSESignatureValidator
    {
        /// <summary>
        /// Fixed context label for single-signer COSE structures, written first in the array the
        /// signature covers.
        /// </summary>
        public const string ContextString = "Signature1";
        public static byte[] ExternalData { get; } = Array.Empty<byte>();

        public bool IsSignatureValid(COSESignatureParameters param, PublicKeyRaw key)
        {
            var sigParams = param;
            if (sigParams.Signature == null)
            {
                Console.WriteLine("[COSE] Signature is empty.");
                return false;
            }

            // The Sig_structure order is context, protected bytes, external data, payload.
            // Changing that order, or re-encoding the protected header, would make valid
            // signatures fail.
            var sigStructure = CBORObject.NewArray();
            sigStructure.Add(ContextString);
            sigStructure.Add(sigParams.ProtectedParametersArray);
            sigStructure.Add(ExternalData);
            sigStructure.Add(sigParams.Content);

            var encodedData = sigStructure.EncodeToBytes();
            var alg = sigParams.ProtectedParameters[1];
            if (alg == null)
            {
                Console.WriteLine("[COSE] Algorithm is empty.");
                return false;
            }

            // This runs before the certificate is parsed, so an unsupported algorithm throws
            // CoseException without touching the key.
            var sig = checkSignature(alg, sigParams.Signature);

            // Create public key
            var certParser = new X509CertificateParser();            
            // key.Data must hold a certificate, not a bare key. Its public key is re-encoded as
            // SubjectPublicKeyInfo and rebuilt as a BouncyCastle key parameter for the signer.
            var cert = certParser.ReadCertificate(key.Data); 
            var certPubKey = cert.GetPublicKey();
            
            var key2 = Org.BouncyCastle.X509.SubjectPublicKeyInfoFactory.CreateSubjectPublicKeyInfo(certPubKey);
            var encoded = key2.GetEncoded();
            var pubKey = Org.BouncyCastle.Security.PublicKeyFactory.CreateKey(encoded);
            
            var algName = getAlgorithmName(alg);
            var signer = SignerUtilities.GetSigner(algName);
            signer.Init(false, pubKey);
            signer.BlockUpdate(encodedData, 0, encodedData.Length);

            var isVerified = signer.VerifySignature(sig);

            return isVerified;
        }

        private static byte[] checkSignature(CBORObject algorithm, byte[] signature)
        {
            var alg = algorithm.AsInt32();
            if (!SignatureAlgorithmManager.IsAlgorithmSupported(alg))
            {
                Console.WriteLine($"[COSE] Algorithm is not supported: {alg}.");
                throw new CoseException(COSEStatus.InvalidSignatureAlgorithm, "Signature algorithm is not supported.");
            }

            // Only ES256, ES384 and ES512 go through SignatureConverter.ConvertToDer; RSA-PSS
            // signatures are returned unchanged.
            if (SignatureAlgorithmManager.IsECDSA(alg))
                signature = SignatureConverter.ConvertToDer(signature);
            return signature;
        }

        private static string getAlgorithmName(CBORObject algorithm)
        {
            var algId = algorithm.AsInt32();
            var name = SignatureAlgorithmManager.GetName(algId);
            return name;
        }
    }
}
