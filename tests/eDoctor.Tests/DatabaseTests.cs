/*
 * Runs the program's database installer against a fresh temporary folder and checks the SQLite
 * file it leaves through raw SQL. The tests check that every table and column of the embedded
 * storage model exists and that the migration and seed rows are as expected. They also check that
 * a second run changes nothing, that a generated master-data script runs on the schema, and that
 * the bundled master-data import replaces rows. Each test gets its own folder from the field
 * initializer, and the constructor writes the key file before any installer call. Dispose puts the
 * process-wide folder and key back, clears the connection pools so the file is released, and
 * deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using eDoctor.Common;
using eDoctor.Model;
using eDoctor.Repositories;
using Xunit;

// The database folder and key are process-wide (EDoctorContext), so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace eDoctor.Tests
{
    /// <summary>
    /// The database as the program creates it at start: the migrations through the program's own
    /// runner, on a new file with an empty key (SQLite here has no encryption).
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// The trailing separator matters because paths below are built by plain concatenation
        /// (folder + "eDoctor.db"), and the first test asserts that the installer stores this exact
        /// string as DBFOLDER_PATH.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "edoctor-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
        /// <summary>
        /// Captured at construction so Dispose can restore both static values for whatever runs
        /// next.
        /// </summary>
        private readonly string oldFolder = EDoctorContext.DBFOLDER_PATH, oldKey = EDoctorContext.DB_ENCRYPTION_PASS;

        public DatabaseTests()
        {
            // A key file that holds an empty key, as a portable restore writes it when no key is set.
            Directory.CreateDirectory(folder);
            // The static key is cleared so that it matches the empty key written to the key file
            // on the next line.
            EDoctorContext.DB_ENCRYPTION_PASS = "";
            DpapiManager.CreateEncryptedPasswordFile(folder + DpapiManager.EncryptFilename, true);
        }

        public void Dispose()
        {
            EDoctorContext.DBFOLDER_PATH = oldFolder;
            EDoctorContext.DB_ENCRYPTION_PASS = oldKey;
            // Pooled connections can keep the database file open, and an open file can make the
            // recursive delete below fail.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Opens a new connection to eDoctor.db in the test folder on each call and returns every
        /// row as an object array in column order. A statement that returns no rows, such as an
        /// UPDATE or a script of inserts, gives an empty list, so the same helper also executes
        /// writes.
        /// </summary>
        private List<object[]> Query(string sql)
        {
            using (var connection = new SQLiteConnection("data source=" + folder + "eDoctor.db"))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                using (var reader = command.ExecuteReader())
                {
                    var rows = new List<object[]>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                    return rows;
                }
            }
        }

        [Fact]
        public void ANewDatabaseGetsEveryTableAndColumnThatTheModelMaps()
        {
            // Precondition: the constructor has written only the key file, so no database exists
            // yet.
            Assert.False(DBInstaller.SqlLiteExists());

            DBInstaller.CreateOrUpgradeDatabase(folder);

            Assert.Equal(folder, EDoctorContext.DBFOLDER_PATH);
            Assert.True(DBInstaller.SqlLiteExists());
            XNamespace ssdl = "http://schemas.microsoft.com/ado/2009/02/edm/ssdl";
            // The storage model (SSDL) embedded in the context's assembly is the reference here:
            // each EntityType is a table and each Property is a column.
            XDocument model = XDocument.Load(typeof(EDoctorContext).Assembly.GetManifestResourceStream("eDoctorModel.ssdl"));
            var tables = model.Root.Elements(ssdl + "EntityType").ToList();
            Assert.Equal(60, tables.Count);
            foreach (XElement table in tables)
            {
                string name = (string)table.Attribute("Name");
                var columns = Query("PRAGMA table_info([" + name + "])").Select(c => (string)c[1]).ToList();
                var mapped = table.Elements(ssdl + "Property").Select(p => (string)p.Attribute("Name"));
                Assert.True(columns.Count > 0, name + " is missing");
                // Except keeps the mapped columns that are absent from the database, each prefixed
                // with its table name so that a failure shows exactly which column is missing.
                Assert.Empty(mapped.Except(columns).Select(c => name + "." + c));
            }

            Assert.Equal(57L, Query("SELECT MAX(Version) FROM VersionInfo").Single()[0]);
            // Migration 48 appended to setting 54, 52 removed 9 and 13, 55 to 57 added 57 to 63.
            Assert.Equal("KEPPAButton,", Query("SELECT Value FROM Setting WHERE Code = 54").Single()[0]);
            // Codes 1 through 63 without 9 and 13 give 61 rows, the same count that the re-run
            // test expects.
            Assert.Equal(Enumerable.Range(1, 63).Where(c => c != 9 && c != 13).Select(c => (long)c),
                Query("SELECT Code FROM Setting ORDER BY Code").Select(r => (long)r[0]));
            Assert.Equal(2, Query("SELECT Title FROM LookUp WHERE TypeId = 23 AND Title IN ('Ολοκληρωμένη', 'Σε Εκκρεμότητα')").Count);
        }

        [Fact]
        public void StartingAgainOnTheSameDatabaseRunsNoMigrationTwice()
        {
            DBInstaller.CreateOrUpgradeDatabase(folder);
            // A marker value that shows whether the second run leaves existing data as it is.
            Query("UPDATE Setting SET Value = 'kept' WHERE Code = 1");

            DBInstaller.CreateOrUpgradeDatabase(folder);

            // VersionInfo holds one row per applied migration, so 57 rows after two runs means no
            // migration was recorded twice.
            Assert.Equal(57L, Query("SELECT COUNT(*) FROM VersionInfo").Single()[0]);
            Assert.Equal("kept", Query("SELECT Value FROM Setting WHERE Code = 1").Single()[0]);
            // 61 is the seeded count from the first run, so the second run inserted no further
            // setting rows.
            Assert.Equal(61L, Query("SELECT COUNT(*) FROM Setting").Single()[0]);
        }

        [Fact]
        public void TheMasterDataScriptOfAnExaminationRunsOnTheDatabase()
        {
            DBInstaller.CreateOrUpgradeDatabase(folder);
            var examination = new MDExamination { ID = 7, Description = "ΟΥΡΙΑ" };
            examination.MDExamSocialInsurances.Add(new MDExamSocialInsurance { SocialInsuranceID = 1, InfoMessage = "info" });
            var kreator = new MDInsertsSQLKreator();
            // The kreator collects insert statements for the examination and its insurance rows,
            // and CreateSQLScript writes them to a file. Running that file through Query checks
            // that the generated SQL fits the migrated schema.
            kreator.addMDExaminationInsertSQLString(examination);
            kreator.CreateSQLScript(folder + "script.sql");

            Query(File.ReadAllText(folder + "script.sql"));

            // Only the child row is read back, found by its ExaminationID of 7.
            Assert.Equal("info", Query("SELECT InfoMessage FROM MDExamSocialInsurance WHERE ExaminationID = 7").Single()[0]);
        }

        [Fact]
        public void TheImporterCopiesTheBundledMasterDataAndReplacesRowsWithTheSameKey()
        {
            DBInstaller.CreateOrUpgradeDatabase(folder);
            // Migration 4 imported the bundled row, and migration 51 moved its date back later on.
            Assert.Equal(new DateTime(1999, 9, 9, 19, 24, 54), Query("SELECT LastUpdate FROM MasterDataUpdate WHERE MasterDataTable = 'Medicine'").Single()[0]);

            // Connection string to the bundled master-data database beside the assembly, with an
            // empty password; the path is built with backslash separators.
            string bundled = @"data source=" + Path.GetDirectoryName(typeof(DBInstaller).Assembly.Location) + "\\DB\\MDDataUnc.db;Password=;";
            DBInstaller.importFromMDDatabase(bundled, EDoctorContext.GetDBEncryptionPassword(), 4);

            var rows = Query("SELECT ID, LastUpdate FROM MasterDataUpdate WHERE MasterDataTable = 'Medicine'");
            // The import replaced the row with the same key, so the row now carries the bundled
            // value, a date with no time part.
            Assert.Equal(new DateTime(1999, 9, 9), rows.Single()[1]);
        }
    }
}
