/*
 * Converts strings to Base64 of their UTF-8 bytes, and encrypts or decrypts them with AES. The key
 * and IV both come from one fixed constant, so the same text always yields the same Base64
 * ciphertext.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CloudConnect.Utility
{
    public static class SimpleBase64
    {
        public static string Encode(string text) { return Convert.ToBase64String(Encoding.UTF8.GetBytes(text)); }
    }

    public static class SimpleEncrypt
    {
        private const string KEY = "CloudConnect.SimpleEncrypt";

        public static string StringEncrypt(string text, bool encrypt)
        {
            using (Aes aes = Aes.Create())
            using (SHA256 sha = SHA256.Create())
            using (MD5 md5 = MD5.Create())
            {
                // SHA-256 gives 32 bytes, so AES runs with a 256-bit key; MD5 gives the 16 bytes
                // an AES IV needs.
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes(KEY));
                aes.IV = md5.ComputeHash(Encoding.UTF8.GetBytes(KEY));
                ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor();
                // Decryption expects Base64 input; malformed Base64 or ciphertext made with
                // another key throws.
                byte[] data = encrypt ? Encoding.UTF8.GetBytes(text) : Convert.FromBase64String(text);
                data = transform.TransformFinalBlock(data, 0, data.Length);
                return encrypt ? Convert.ToBase64String(data) : Encoding.UTF8.GetString(data);
            }
        }
    }
}
