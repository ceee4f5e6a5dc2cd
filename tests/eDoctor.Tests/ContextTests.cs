/*
 * Checks the database context's static settings: with an empty key, reading the connection string
 * must leave a ten-character upper-case key behind, create a key file in the folder, and name both
 * the folder's database and that key. The key file must then give the same key back, and creating
 * the key file a second time must throw. The folder and key are static and shared, so the test
 * saves them first and, in finally, restores them and deletes its temporary folder.
 */
using System;
using System.IO;
using eDoctor.Repositories;
using Xunit;

namespace eDoctor.Tests
{
    /// <summary>
    /// The key file and the connection string that the context builds from the configuration.
    /// </summary>
    public class ContextTests
    {
        [Fact]
        public void ConnectionStringCarriesTheFolderAndTheKeyThatTheKeyFileKeeps()
        {
            // A new folder on each run. It ends in a separator because the assertions join it
            // directly to file names.
            string folder = Path.Combine(Path.GetTempPath(), "edoctor-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(folder);
            string oldFolder = EDoctorContext.DBFOLDER_PATH, oldKey = EDoctorContext.DB_ENCRYPTION_PASS;
            try
            {
                EDoctorContext.DBFOLDER_PATH = folder;
                EDoctorContext.DB_ENCRYPTION_PASS = "";

                // This read comes before the key is read, so the next assertion checks the key
                // that this read left behind.
                string connectionString = EDoctorContext.ConnectionString;
                string key = EDoctorContext.DB_ENCRYPTION_PASS;
                Assert.Matches("^[A-Z0-9]{10}$", key);
                Assert.Contains("data source=" + folder + "eDoctor.db;Password=" + key + ";", connectionString);
                Assert.DoesNotContain("|%", connectionString);

                // The key file gives the same key back once the cached one is gone.
                string keyFile = folder + DpapiManager.EncryptFilename;
                Assert.True(File.Exists(keyFile));
                EDoctorContext.DB_ENCRYPTION_PASS = "";
                Assert.Equal(key, EDoctorContext.GetDBEncryptionPassword());
                // The key file already exists at this point, so creating it again must fail.
                Assert.Throws<Exception>(() => DpapiManager.CreateEncryptedPasswordFile(keyFile));
            }
            finally
            {
                EDoctorContext.DBFOLDER_PATH = oldFolder;
                EDoctorContext.DB_ENCRYPTION_PASS = oldKey;
                Directory.Delete(folder, true);
            }
        }
    }
}
