/*
 * Encrypts and decrypts strings with RSA keys in the .NET XML key format, and converts a PEM
 * public key into that format using BouncyCastle. Text is encoded as UTF-8 and ciphertext is
 * carried as Base64, so Decrypt expects exactly what Encrypt returns.
 */
using Org.BouncyCastle.OpenSsl;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Utils
{
    public static class RSAUtil
    {
        public static string Encrypt(string publicKey, string content)
        {

            RSACryptoServiceProvider rsaSp = new RSACryptoServiceProvider();
            rsaSp.FromXmlString(publicKey);
            // false selects PKCS#1 v1.5 padding instead of OAEP. The UTF-8 bytes must fit in one
            // block, e.g. at most 117 bytes for a 1024-bit key.
            byte[] cipherbytes = rsaSp.Encrypt(Encoding.UTF8.GetBytes(content), false);
            return Convert.ToBase64String(cipherbytes);
        }


        public static string Decrypt(string privateKey, string content)
        {
            RSACryptoServiceProvider rsaSp = new RSACryptoServiceProvider();
            rsaSp.FromXmlString(privateKey);
            // The XML must contain the private key parts, and the padding mode must match the one
            // Encrypt uses.
            byte[] bytes = rsaSp.Decrypt(Convert.FromBase64String(content), false);
            return Encoding.UTF8.GetString(bytes);
        }


        public static string PemPublicKeyToXml(string pemPublicKeyStr)
        {
            Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters publicKeyParameters;
            using (MemoryStream ms = new MemoryStream(Encoding.ASCII.GetBytes(pemPublicKeyStr)))
            using (StreamReader sr = new StreamReader(ms))
            {
                // ReadObject yields a key-parameter object for a PEM public key; any other PEM
                // object type fails at this cast.
                publicKeyParameters = (Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters)new PemReader(sr).ReadObject();
            }

            // ToByteArrayUnsigned drops the sign byte a BigInteger may carry, giving the
            // big-endian unsigned bytes RSAParameters expects.
            RSAParameters xmlPublicKey = new RSAParameters()
            {
                Modulus = publicKeyParameters.Modulus.ToByteArrayUnsigned(),
                Exponent = publicKeyParameters.Exponent.ToByteArrayUnsigned()
            };
            string output;
            using (RSACryptoServiceProvider csp = new RSACryptoServiceProvider())
            {
                csp.ImportParameters(xmlPublicKey);
                // false exports only Modulus and Exponent, which is the public-key XML that
                // Encrypt accepts.
                output = csp.ToXmlString(false);
            }
            return output;
        }
    }
}
