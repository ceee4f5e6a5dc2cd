using eDoctor.Repositories;
using FluentMigrator;
using System.Data.SQLite;
using System.IO;
using System.Reflection;

namespace eDoctor.Common.DBMigrator
{
    /// <summary>
    /// Base of the migrations. Its SQL runs at once, while the runner collects the migration, on a
    /// connection of its own to the program's database, so a script may hold its own
    /// BEGIN TRANSACTION ... COMMIT. Statements added through Execute run afterwards in the runner's
    /// transaction.
    /// </summary>
    public abstract class MigrationExecuter : Migration
    {
        /// <summary>
        /// Runs a script that lies next to the program, e.g. "DB\\DefaultScript.txt".
        /// </summary>
        protected void ExecuteScript(string scriptPath)
        {
            string path = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), scriptPath.Replace('\\', Path.DirectorySeparatorChar));
            ExecuteSlq(File.ReadAllText(path));
        }

        protected void ExecuteSlq(string sql)
        {
            using (SQLiteConnection connection = DBInstaller.OpenDatabase(EDoctorContext.GetDBEncryptionPassword()))
            {
                DBInstaller.ExecuteSqltoSqlite(connection, sql);
            }
        }
    }
}
