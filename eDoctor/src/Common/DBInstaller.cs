using eDoctor.Common.DBMigrator;
using eDoctor.Repositories;
using FluentMigrator.Runner;
using FluentMigrator.Runner.Initialization;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;

namespace eDoctor.Common
{
    /// <summary>
    /// Creates the program's SQLite database and keeps it at the newest migration. The database is
    /// the file that the connection string jalvoZaConnStr names inside EDoctorContext.DBFOLDER_PATH,
    /// keyed with EDoctorContext.GetDBEncryptionPassword().
    /// </summary>
    public static class DBInstaller
    {
        /// <summary>
        /// The start of the program: sets the database folder, then creates the database when it
        /// is missing (with a new key, see EDoctorContext.GetDBEncryptionPassword) and runs every
        /// migration it has not had yet (Mig001..Mig057).
        /// </summary>
        public static void CreateOrUpgradeDatabase(string dbFolderPath)
        {
            EDoctorContext.DBFOLDER_PATH = dbFolderPath;
            Directory.CreateDirectory(dbFolderPath);

            // The migrations' own connections write while the runner's transaction is open, so the
            // runner's transaction starts deferred: it takes no lock until its own statements run.
            string connectionString = WithoutEmptyPassword(StoreConnectionString(EDoctorContext.GetDBEncryptionPassword())) + "Default IsolationLevel=ReadCommitted;";

            using (ServiceProvider services = new ServiceCollection()
                .AddFluentMigratorCore()
                .ConfigureRunner(runner => runner
                    .AddSQLite()
                    .WithGlobalConnectionString(connectionString))
                .AddSingleton<IMigrationSourceItem>(new Migrations())
                .BuildServiceProvider(false))
            {
                services.GetRequiredService<IMigrationRunner>().MigrateUp();
            }
        }

        /// <summary>
        /// The migrations of this assembly, for the runner. Types that cannot be loaded (the windows,
        /// where WPF is missing, as under Mono) are passed over instead of failing the whole scan.
        /// </summary>
        private class Migrations : IMigrationSourceItem
        {
            public IEnumerable<Type> MigrationTypeCandidates
            {
                get
                {
                    Type[] types;
                    try
                    {
                        types = typeof(MigrationExecuter).Assembly.GetTypes();
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        types = ex.Types;
                    }
                    // Only the migrations' namespace is looked into: a type elsewhere may hold a
                    // field of a type that does not load here (WPF under Mono).
                    return types.Where(t => t != null && t.Namespace == typeof(MigrationExecuter).Namespace && !t.IsAbstract && typeof(MigrationExecuter).IsAssignableFrom(t));
                }
            }
        }

        /// <summary>
        /// True when the database file exists.
        /// </summary>
        public static bool SqlLiteExists()
        {
            return File.Exists(new SQLiteConnectionStringBuilder(StoreConnectionString("")).DataSource);
        }

        /// <summary>
        /// Copies every table of a bundled master-data database into the same table of the
        /// program's database, row by row; a row whose key is already there is replaced.
        /// </summary>
        public static void importFromMDDatabase(string connectionString, string dbEncryptionPassword, int migrationNumber)
        {
            // The callers build the bundled file's path with Windows separators.
            using (SQLiteConnection source = Open(connectionString.Replace('\\', Path.DirectorySeparatorChar)))
            using (SQLiteConnection target = OpenDatabase(dbEncryptionPassword))
            using (SQLiteTransaction transaction = target.BeginTransaction())
            {
                List<string> tables = new List<string>();
                using (SQLiteCommand command = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'", source))
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        tables.Add(reader.GetString(0));
                }

                foreach (string table in tables)
                {
                    int rows = 0;
                    using (SQLiteCommand select = new SQLiteCommand("SELECT * FROM [" + table + "]", source))
                    using (SQLiteDataReader reader = select.ExecuteReader())
                    using (SQLiteCommand insert = new SQLiteCommand(target))
                    {
                        string[] columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
                        insert.CommandText = "INSERT OR REPLACE INTO [" + table + "] ([" + string.Join("], [", columns) + "]) VALUES (" + string.Join(", ", columns.Select((c, i) => "@p" + i)) + ")";
                        insert.Transaction = transaction;

                        while (reader.Read())
                        {
                            insert.Parameters.Clear();
                            for (int i = 0; i < columns.Length; i++)
                                insert.Parameters.AddWithValue("@p" + i, reader.GetValue(i));
                            insert.ExecuteNonQuery();
                            rows++;
                        }
                    }
                    Console.WriteLine("Migration " + migrationNumber + ": " + rows + " rows into " + table);
                }

                transaction.Commit();
            }
        }

        public static void ExecuteSqltoSqlite(SQLiteConnection connection, string sql)
        {
            using (SQLiteCommand command = new SQLiteCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Opens the program's database with the given key.
        /// </summary>
        internal static SQLiteConnection OpenDatabase(string dbEncryptionPassword)
        {
            return Open(StoreConnectionString(dbEncryptionPassword));
        }

        /// <summary>
        /// The SQLite part of jalvoZaConnStr, with its placeholders filled in as
        /// EDoctorContext.ConnectionString fills them.
        /// </summary>
        private static string StoreConnectionString(string dbEncryptionPassword)
        {
            DbConnectionStringBuilder entityConnectionString = new DbConnectionStringBuilder();
            entityConnectionString.ConnectionString = ConfigurationManager.ConnectionStrings[EDoctorContext.ContainerName].ConnectionString
                .Replace("|%AppData%|", EDoctorContext.DBFOLDER_PATH)
                .Replace("|%DbPassword%|", ";Password=" + dbEncryptionPassword + ";");
            return (string)entityConnectionString["provider connection string"];
        }

        private static SQLiteConnection Open(string connectionString)
        {
            SQLiteConnection connection = new SQLiteConnection(WithoutEmptyPassword(connectionString));
            connection.Open();
            return connection;
        }

        /// <summary>
        /// An empty key stands for a file without encryption: its empty Password entry is left out,
        /// since a SQLite build without encryption refuses any Password entry.
        /// </summary>
        private static string WithoutEmptyPassword(string connectionString)
        {
            return connectionString.Replace(";Password=;", ";");
        }
    }
}
