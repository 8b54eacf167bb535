/*
 * Hashing and decryption helpers with no shared state: an MD5 hex digest, AES-CBC decryption of
 * base64 text, and a DES entry point that always throws NotSupportedException whatever its input.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace EvriVio.Uninstall.Utils
{
    public static class Encrypt
    {
        /// <summary>
        /// UTF-8 字节的 MD5，小写十六进制（机器码、请求签名）
        /// </summary>
        public static string CreateMD5UniqueID(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder hex = new StringBuilder();
                // Each of MD5's 16 bytes becomes two lowercase hex digits, so the result is always
                // 32 characters; "abc" gives 900150983cd24fb0d6963f7d28e17f72.
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }

        /// <summary>
        /// AES-CBC、PKCS7 解密：base64 密文，UTF-8 的 key 和 iv，得到 UTF-8 文本；空文本得到 ""
        /// </summary>
        public static string AESDecrypt(string text, string key, string iv)
        {
            // Null or empty text returns here before the key and IV are touched, so bad key
            // material is only detected for non-empty input.
            if (string.IsNullOrEmpty(text))
                return "";
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                // The key must come to 16, 24 or 32 UTF-8 bytes and the IV to 16, or this call
                // throws; invalid base64 throws a FormatException on the next line.
                using (ICryptoTransform decryptor = aes.CreateDecryptor(Encoding.UTF8.GetBytes(key), Encoding.UTF8.GetBytes(iv)))
                {
                    byte[] data = Convert.FromBase64String(text);
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
                }
            }
        }

        /// <summary>
        /// 旧版客户端配置里加密的 BaseUrl：这里不解码
        /// </summary>
        public static string DecryptDES(string text)
        {
            throw new NotSupportedException("The DES-encrypted value of the old client's config is not decoded here.");
        }
    }
}
