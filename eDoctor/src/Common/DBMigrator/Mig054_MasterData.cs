/*
 * Migration 54 fills setting 49 with the Attachments folder beside the executing assembly, but
 * only when its Value is null or empty.
 */
using eDoctor.Repositories;
using FluentMigrator;
using System;
using System.IO;
using System.Reflection;

namespace eDoctor.Common.DBMigrator
{
    [Migration(54)]
    public class Mig054_MasterData : MigrationExecuter
    {
        public override void Up()
        {
            string attachmentsFolderPath = "";
            // If the location lookup throws, the path stays empty and the update writes an empty
            // Value.
            try
            {
                attachmentsFolderPath =  Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Attachments";
            }
            catch { }

            // Single quotes in the path are doubled for the SQL literal, so C:\Doc's
            // App\Attachments is written as C:\Doc''s App\Attachments.
            string sql =
                 "BEGIN TRANSACTION;" +
"update[main].[Setting] set Value = '" + attachmentsFolderPath.Replace("'", "''") + "'where code = 49 and(Value is null or Value = '');" +
                "COMMIT;";
            ExecuteSlq(sql);
        }

        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
