/*
 * Creates and reads a file holding a password encrypted with Windows DPAPI in current-user scope.
 * CreateEncryptedPasswordFile builds a random 10-character password, or a fixed one for portable
 * restores, encrypts it through Protect and writes the cipher text to a new file;
 * getPasswordFromEncryptedFile reads it back through Unprotect. Only the same Windows user can
 * decrypt it, with the same entropy bytes on both sides.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace eDoctor.Repositories
{
    /// <summary>
    /// DPAPI manager.
    /// </summary>
    public static class DpapiManager
    {
        static byte[] additionalEntropy = { 0, 0, 0, 0, 0 };

        // The demo application will encrypt using Current User scope and store
        // the cipher-text inside a file
        public static readonly string EncryptFilename = "encrypt.bin";
        /// <summary>
        /// Gets the encrypted password file. (Internal usage)
        /// </summary>
        /// <param name="strFilename"></param>
        /// <returns></returns>
        public static string CreateEncryptedPasswordFile(String strFilename, Boolean isRestoredInPortable = false)
        {
            if (File.Exists(strFilename))
                throw new Exception("File already exists in the same directory : encrypt.bin");

            // character array containing the valid characters
            string chars = @"ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

            string password;

            // initialize the random number generator
            using (RandomNumberGenerator random = new RNGCryptoServiceProvider())
            {
                // create an array of valid characters of length password length
                // fill the array via a loop selecting random characters from the
                // character string
                password = new string(
                    (from s in Enumerable.Repeat<string>(chars, 10)
                     select s[NextSecureIndex(random, s.Length)]).ToArray<char>());
            }

            // The random password is still generated but is replaced by the context's fixed
            // encryption password, so a restored portable copy gets a known password.
            if (isRestoredInPortable)
            {
                password = EDoctorContext.DB_ENCRYPTION_PASS;
            }

            byte[] cipherText = Protect(Encoding.ASCII.GetBytes(password));
            if (cipherText == null)
                throw new CryptographicException("The password could not be encrypted.");
            // CreateNew makes the write fail with an IOException if the file appeared after the
            // existence check, so an existing file is never overwritten.
            using (FileStream encrypted = new FileStream(strFilename, FileMode.CreateNew, FileAccess.Write))
            {
                encrypted.Write(cipherText, 0, cipherText.Length);                
            }
            
            // Returns the plain password to the caller; only the encrypted form is stored.
            return password;
        }

        /// <summary>
        /// Rejection sampling gives an unbiased index: with max 36 the limit is 252, bytes 252 to
        /// 255 are redrawn, and each of the 36 characters maps to exactly 7 byte values.
        /// </summary>
        private static int NextSecureIndex(RandomNumberGenerator random, int max)
        {
            int limit = 256 - (256 % max);
            byte[] buffer = new byte[1];
            do
            {
                random.GetBytes(buffer);
            }
            while (buffer[0] >= limit);
            return buffer[0] % max;
        }

        public static string getPasswordFromEncryptedFile(String strFilename)
        {
            
            byte[] cipherText = File.ReadAllBytes(strFilename);
            byte[] decryptedData = Unprotect(cipherText);

            return Encoding.ASCII.GetString(decryptedData); 
        }

        /// <summary>
        /// Logs to the console and returns null on failure, which CreateEncryptedPasswordFile turns
        /// into a thrown CryptographicException.
        /// </summary>
        private static byte[] Protect(byte[] data)
        {
            try
            {
                return ProtectedData.Protect(data, additionalEntropy, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("Data was not encrypted. An error occurred.");
                Console.WriteLine(e.ToString());
                return null;
            }
        }

        private static byte[] Unprotect(byte[] data)
        {
            try
            {
                return ProtectedData.Unprotect(data, additionalEntropy, DataProtectionScope.CurrentUser);
            }
            catch (CryptographicException e)
            {
                Console.WriteLine("Data was not decrypted. An error occurred.");
                Console.WriteLine(e.ToString());
                return null;
            }
        }


    }
}
