/*
 * Migration 55 inserts setting 57, OpenBrowserInTabCheckbox, with Value 'false' and IsHidden 0.
 * Unlike the inserts in migrations 50 and 57, this insert has no NOT EXISTS guard. Down only
 * prints a message.
 */
using eDoctor.Repositories;
using FluentMigrator;
using System;

namespace eDoctor.Common.DBMigrator
{
    [Migration(55)]
    public class Mig055_MasterData : MigrationExecuter
    {
        public override void Up()
        {
            string sql =
                 "BEGIN TRANSACTION; " +
                    "INSERT INTO [main].[Setting] ([Code], [Title], [Value], [IsHidden]) " +
                    "SELECT  57, 'OpenBrowserInTabCheckbox', 'false', 0; " +
                "COMMIT;";
            ExecuteSlq(sql);
        }

        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
