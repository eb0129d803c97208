/*
 * RSA encryption and decryption of UTF-8 strings with keys in .NET XML form, with the ciphertext
 * carried as Base64. PemPublicKeyToXml uses Bouncy Castle to turn a PEM public key into that XML
 * form, so its result can be passed to Encrypt. Decrypt needs XML that includes the private
 * parameters.
 */
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace norlenex.Util
{
    /// <summary>
    /// NET的非对称加密，只有公钥发布
    /// </summary>
    public static class RSAUtil
    {
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="publicKey">公钥</param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string Encrypt(string publicKey, string content)
        {
            RSACryptoServiceProvider Provider = new RSACryptoServiceProvider();
            Provider.FromXmlString(publicKey);
            byte[] byteContent = Encoding.UTF8.GetBytes(content);
            // false selects PKCS#1 v1.5 padding, which limits the plaintext to the key size in
            // bytes minus 11. For example, a 2048-bit key allows 245 UTF-8 bytes.
            byte[] item = Provider.Encrypt(byteContent, false);
            return Convert.ToBase64String(item);
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="privateKey">私钥</param>
        /// <param name="content">密文</param>
        /// <returns></returns>
        public static string Decrypt(string privateKey, string content)
        {
            RSACryptoServiceProvider Provider = new RSACryptoServiceProvider();
            Provider.FromXmlString(privateKey);
            // Text that is not valid Base64 throws a FormatException here.
            byte[] byteContent = Convert.FromBase64String(content);
            // The padding flag must match the one Encrypt used.
            byte[] item = Provider.Decrypt(byteContent, false);
            return Encoding.UTF8.GetString(item);
        }

        /// <summary>
        /// 将 PEM 格式的公钥字符串转换为 RSA XML 格式的公钥字符串
        /// </summary>
        /// <param name="pemPublicKeyStr">PEM格式的公钥</param>
        /// <returns>RSA XML格式的公钥</returns>
        public static string PemPublicKeyToXml(string pemPublicKeyStr)
        {
            RsaKeyParameters pemPublicKey;

            //PEM格式的Key解析
            using (MemoryStream publicStream = new MemoryStream(Encoding.ASCII.GetBytes(pemPublicKeyStr)))
            {
                using (StreamReader publicStreamReader = new StreamReader(publicStream))
                {
                    var pemReader = new PemReader(publicStreamReader);
                    // If the PEM holds a different object type, the cast throws.
                    pemPublicKey = (RsaKeyParameters)pemReader.ReadObject();
                }
            }

            //Bouncy Castle 密钥实体转换为 .NET RSA 密钥实体
            RSAParameters rsaPublicKey = new RSAParameters
            {
                Modulus = pemPublicKey.Modulus.ToByteArrayUnsigned(),
                Exponent = pemPublicKey.Exponent.ToByteArrayUnsigned()
            };

            string xmlPublicKeyStr;
            using (RSACryptoServiceProvider rsaKeyConvert = new RSACryptoServiceProvider())
            {
                // ToByteArrayUnsigned gives big-endian magnitudes without the extra leading zero
                // sign byte that a signed conversion could add.
                rsaKeyConvert.ImportParameters(rsaPublicKey);

                // false exports only the Modulus and Exponent.
                xmlPublicKeyStr = rsaKeyConvert.ToXmlString(false);
            }

            return xmlPublicKeyStr;
        }
    }
}
