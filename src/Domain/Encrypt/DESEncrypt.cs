/*
 * Encrypts text with DES in its default CBC mode with PKCS#7 padding, using one fixed 8-byte
 * constant as both key and IV, and returns Base64. SiteTests decrypts the output the same way.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace OKPlatform.Domain.Encrypt
{
    public class DESEncrypt
    {
        private const string Key = "okmall01";

        /// <summary>
        /// DES加密，返回Base64文本
        /// </summary>
        public static string Encrypt(string text)
        {
            byte[] key = Encoding.UTF8.GetBytes(Key);
            using (DESCryptoServiceProvider des = new DESCryptoServiceProvider())
            using (ICryptoTransform encryptor = des.CreateEncryptor(key, key))
            {
                // Null is encrypted as the empty string, which still produces one padding block.
                byte[] input = Encoding.UTF8.GetBytes(text ?? string.Empty);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(input, 0, input.Length));
            }
        }
    }
}
