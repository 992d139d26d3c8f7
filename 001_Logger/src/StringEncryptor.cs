/*
 * Encrypts a string with AES under a fixed key and a new random IV per call, so equal inputs give
 * different outputs. It returns Base64 of the IV followed by the ciphertext, and a reader must
 * take the first IV-length bytes as the IV.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace ConfigurationProvider
{
    /// <summary>
    /// Encrypts text for the log with AES under the key held here; a fresh IV leads each result.
    /// </summary>
    public static class StringEncryptor
    {
        /// <summary>
        /// The key is 32 ASCII bytes, which selects AES-256.
        /// </summary>
        private static readonly byte[] Key = Encoding.ASCII.GetBytes("TFaceAuth-Logger-AES-Key-32Bytes");

        public static string Encrypt(string plainText)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                aes.GenerateIV();
                using (ICryptoTransform encryptor = aes.CreateEncryptor())
                {
                    byte[] plain = Encoding.UTF8.GetBytes(plainText);
                    byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                    // With the default CBC mode and PKCS7 padding, a 25-byte input pads to 32
                    // bytes, so the result is 16 + 32 = 48 bytes, or 64 Base64 characters.
                    byte[] result = new byte[aes.IV.Length + cipher.Length];
                    Buffer.BlockCopy(aes.IV, 0, result, 0, aes.IV.Length);
                    Buffer.BlockCopy(cipher, 0, result, aes.IV.Length, cipher.Length);
                    return Convert.ToBase64String(result);
                }
            }
        }
    }
}
