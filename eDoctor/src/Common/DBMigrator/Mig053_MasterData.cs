/*
 * Migration 53 adds medicine frequency rows 13 and 14, with Greek labels for every 8 weeks and
 * every 12 weeks. Their last values, 56 and 84, are those week counts times seven.
 */
using eDoctor.Repositories;
using FluentMigrator;
using System;

namespace eDoctor.Common.DBMigrator
{
    [Migration(53)]
    public class Mig053_MasterData : MigrationExecuter
    {
        public override void Up()
        {
            string sql =
                "BEGIN TRANSACTION;" +
                "INSERT INTO [main].[MDMedicineFrequency] VALUES (13, 'κάθε 8 εβδομάδες', 1,56),(14, 'κάθε 12 εβδομάδες', 1,84);" +
                "COMMIT;";
            ExecuteSlq(sql);
        }

        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
