/*
 * Decrypts Base64 text that was encrypted with Triple DES in ECB mode with PKCS7 padding, using
 * the MD5 hash of the key string's UTF-8 bytes as the key, and returns the plaintext read as
 * UTF-8.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace FT.TradingBL
{
    public static class CommonMethods
    {
        public static string DecryptTDES(string cipherText, string key)
        {
            using (MD5 md5 = MD5.Create())
            using (TripleDES tripleDes = TripleDES.Create())
            {
                // MD5 yields 16 bytes, which Triple DES takes as a two-key key.
                tripleDes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes(key));
                tripleDes.Mode = CipherMode.ECB;
                tripleDes.Padding = PaddingMode.PKCS7;
                // Text that is not valid Base64 throws FormatException here; a wrong key usually
                // fails on padding in TransformFinalBlock with a CryptographicException.
                byte[] cipherBytes = Convert.FromBase64String(cipherText);
                using (ICryptoTransform decryptor = tripleDes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
                }
            }
        }
    }
}
