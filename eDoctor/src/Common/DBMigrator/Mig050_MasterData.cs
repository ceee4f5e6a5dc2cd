/*
 * Migration 50 runs one transaction through ExecuteSlq. It creates the
 * DoctorsActiveSubstanceToICD10sRelation table, keyed by active substance, and adds setting 56,
 * AutoICD10ActiveSubstancesRelation, with Value 'true'.
 */
using eDoctor.Repositories;
using FluentMigrator;
using System;

namespace eDoctor.Common.DBMigrator
{
    [Migration(50)]
    public class Mig050_MasterData : MigrationExecuter
    {
        public override void Up()
        {
            // The WHERE NOT EXISTS guard inserts setting 56 only when no row with that code
            // exists, so an existing value is kept on a rerun.
            string sql = 
                "BEGIN TRANSACTION; " +
                    "CREATE TABLE DoctorsActiveSubstanceToICD10sRelation (ActiveSubstance nvarchar PRIMARY KEY,ICD10s nvarchar);" +
                    "INSERT INTO [main].[Setting] (  [Code], [Title], [Value], [IsHidden] )" +
                    "SELECT  56, 'AutoICD10ActiveSubstancesRelation', 'true', 0 " +
                    "WHERE NOT EXISTS (SELECT 1 FROM [main].[Setting] " +
                    "WHERE [Setting].[Code] = 56); " +
                "COMMIT;";
            ExecuteSlq(sql);
        }

        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
