using System;
using System.Security.Cryptography;
using System.Text;

namespace Utilities
{
    public static partial class Utils
    {
        /// <summary>
        /// The MD5 of the text's UTF-8 bytes as 32 lower-case hex digits: a stable key for one
        /// user or patient that does not show the text itself.
        /// </summary>
        public static string createHash(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder sb = new StringBuilder();
                foreach (byte b in hash)
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }

        /// <summary>
        /// Encrypts the text for this Windows user (DPAPI), as Base64, for the program's local
        /// log files.
        /// </summary>
        public static string encryptData(string text)
        {
            byte[] cipher = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(cipher);
        }

        /// <summary>
        /// Reverses encryptData; it throws on text that encryptData did not write for this user.
        /// </summary>
        public static string decryptData(string base64)
        {
            byte[] plain = ProtectedData.Unprotect(Convert.FromBase64String(base64.Trim()), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(plain);
        }
    }
}
