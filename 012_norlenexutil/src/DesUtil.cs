/*
 * Encrypts strings with AES into Base64 text and decrypts them back. Key and IV strings become
 * bytes through UTF-8, and the shorter overloads fill in the class defaults for whatever is
 * missing. Encryption logs failures and returns an empty string. Decryption returns null only for
 * input that is not valid Base64 and lets other errors propagate.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace norlenex.Util
{
    public static class DesUtil
    {
        /// <summary>
        /// The UTF-8 byte counts of these defaults must fit AES key and IV sizes; otherwise
        /// encryption returns empty and decryption throws.
        /// </summary>
        private static readonly string DefaultKey = "KEY_PLACEHOLDER_";
        private static readonly string DefaultIV = "IV_PLACEHOLDER__";

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string DESEncrypt(string data)
        {
            return DESEncrypt(data, DefaultKey, DefaultIV);
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="data"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string DESEncrypt(string data, string key)
        {
            return DESEncrypt(data, key, DefaultIV);
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string DESDecrypt(string data)
        {
            return DESDecrypt(data, DefaultKey, DefaultIV);
        }

        /// <summary>
        /// 利用AES加密
        /// </summary>
        /// <param name="data">待加密的字符串</param>
        /// <param name="key">密钥（16/24/32字节）</param>
        /// <param name="iv">初始化向量（16字节）</param>
        /// <returns>加密后的字符串</returns>
        public static string DESEncrypt(string data, string key, string iv)
        {
            try
            {
                // After UTF-8 encoding the key must be 16, 24 or 32 bytes and the IV 16 bytes, so
                // multi-byte characters can push a short key past the limit.
                byte[] bKey = Encoding.UTF8.GetBytes(key);
                byte[] bIV = Encoding.UTF8.GetBytes(iv);

                var aes = Aes.Create();
                int keysize = aes.KeySize;
                var memStream = new MemoryStream();
                var newStream = new CryptoStream(memStream, aes.CreateEncryptor(bKey, bIV), CryptoStreamMode.Write);
                var writer = new StreamWriter(newStream, Encoding.UTF8);
                writer.Write(data);
                // The writer is flushed first so every buffered character reaches the CryptoStream
                // before FlushFinalBlock pads and writes the last block.
                writer.Flush();
                newStream.FlushFinalBlock();
                writer.Flush();
                // GetBuffer can be longer than the data written, so only the first Length bytes
                // are encoded.
                return Convert.ToBase64String(memStream.GetBuffer(), 0, (int)memStream.Length);
            }
            catch (Exception ex)
            {
                Log.Error($"Error:{ex}");
                return string.Empty;
            }
        }

        /// <summary>
        /// 利用AES解密
        /// </summary>
        /// <param name="data">待解密的字符串</param>
        /// <param name="key">密钥（16/24/32字节）</param>
        /// <param name="iv">初始化向量（16字节）</param>
        /// <returns>解密后的字符串</returns>
        public static string DESDecrypt(string data, string key, string iv)
        {
            byte[] bKey = Encoding.UTF8.GetBytes(key);
            byte[] bIV = Encoding.UTF8.GetBytes(iv);
            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String(data);
            }
            catch
            {
                // Only malformed Base64 returns null; a wrong key, IV or padding shows up as an
                // exception from the reads below.
                return null;
            }
            var aes = Aes.Create();
            using var memoryStream = new MemoryStream(bytes);
            using var cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(bKey, bIV), CryptoStreamMode.Read);
            var reader = new StreamReader(cryptoStream, Encoding.UTF8);
            return reader.ReadToEnd();
        }
    }
}
