using System;
using System.Security.Cryptography;
using System.Text;

namespace RSyncTray
{
    /// <summary>
    /// Protects the password kept in the user's config file: it is encrypted for the signed-in
    /// Windows user (DPAPI) and stored as Base64, so only that user can read it back.
    /// </summary>
    class EncryptionDecryption
    {
        public static string Encrypt(string plainText)
        {
            byte[] data = ProtectedData.Protect(Encoding.UTF8.GetBytes(plainText), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        /// <summary>A missing stored value (null or empty) comes back unchanged.</summary>
        public static string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return cipherText;
            }
            byte[] data = ProtectedData.Unprotect(Convert.FromBase64String(cipherText), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }
    }
}
