/*
 * Encrypts and decrypts text with AES, deriving both key and IV from one key string: SHA-256 gives
 * a 32-byte key and MD5 a 16-byte IV. encryptValue returns Base64, and decryptData takes that
 * Base64 back to UTF-8 text.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace framework_library
{
    /// <summary>
    /// reversible encryption keyed by a string: the same value and key always give the same text, so stored values can be matched
    /// </summary>
    public class encryption
    {
        private readonly byte[] key;
        private readonly byte[] iv;

        public encryption(string keyText)
        {
            using (SHA256 sha = SHA256.Create())
                key = sha.ComputeHash(Encoding.UTF8.GetBytes(keyText));
            using (MD5 md5 = MD5.Create())
                iv = md5.ComputeHash(Encoding.UTF8.GetBytes(keyText));
        }

        private string Transform(byte[] data, bool encrypt)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = key;
                aes.IV = iv;
                ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor();
                // The other Aes settings are left at their defaults (CBC, PKCS7 padding), so
                // output length is rounded up to whole 16-byte blocks.
                byte[] result = transform.TransformFinalBlock(data, 0, data.Length);
                return encrypt ? Convert.ToBase64String(result) : Encoding.UTF8.GetString(result);
            }
        }

        public string encryptValue(string value)
        {
            // Null is encrypted as ""; an empty input still yields one padded block, 24 Base64
            // characters.
            return Transform(Encoding.UTF8.GetBytes(value ?? ""), true);
        }

        public string decryptData(string value)
        {
            return Transform(Convert.FromBase64String(value ?? ""), false);
        }
    }
}
