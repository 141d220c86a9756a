/*
 * Hashes the UTF-8 bytes of the string with SHA-512 and returns the 64-byte digest as 88 Base64
 * characters. A null string throws. Each call creates and disposes its own hasher.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using MITEVEX.Helpers.Interfaces;

namespace MITEVEX.Droid.Helpers
{
    /// <summary>
    /// SHA-512 of the UTF-8 text, in Base64
    /// </summary>
    public class HashService : IHashService
    {
        public string ComputeHashSHA512(string value)
        {
            using (SHA512 sha512 = SHA512.Create())
            {
                return Convert.ToBase64String(sha512.ComputeHash(Encoding.UTF8.GetBytes(value)));
            }
        }
    }
}
