/*
 * Migration 52 deletes the Setting rows with Code 9 or 13 inside one transaction, so both are
 * removed or neither is. Down only prints a message.
 */
using eDoctor.Repositories;
using FluentMigrator;
using System;

namespace eDoctor.Common.DBMigrator
{
    [Migration(52)]
    public class Mig052_MasterData : MigrationExecuter
    {
        public override void Up()
        {
            string sql =
                "BEGIN TRANSACTION; " +
                "DELETE FROM [main].[Setting]" +
                "WHERE Code = 9 OR  Code = 13" +
                " ;COMMIT;";
            ExecuteSlq(sql);
        }

        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
