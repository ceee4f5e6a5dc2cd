/*
 * Migration 56 adds four settings in one transaction. Setting 58 holds a JSON array of Greek
 * receipt reasonings, 59 a certified provider link, 60 the provider email and 61 the provider
 * password.
 */
using eDoctor.Repositories;
using FluentMigrator;
using System;

namespace eDoctor.Common.DBMigrator
{
    [Migration(56)]
    public class Mig056_MasterData : MigrationExecuter
    {
        public override void Up()
        {
            // Only setting 61 is stored with IsHidden 1; the others use 0. The value for 58 ends
            // with a carriage return and line feed after the array. None of these inserts checks
            // whether the code already exists.
            string sql =
                 "BEGIN TRANSACTION; " +
                 "INSERT INTO [main].[Setting] ([Code], [Title], [Value], [IsHidden]) " +
                  "VALUES (58, 'ReceiptReasonings', '[\"Άυλη συνταγογράφηση\",\"Γνωμάτευση\",\"Επίσκεψη στο ιατρείο\",\"Εξέταση\",\"Ιατρικές Υπηρεσίες\",\"Παραπεμπτικογράφηση\",\"Συμμετοχή\",\"Συνταγογράφηση\"]\r\n', 0); " +
                 "INSERT INTO [main].[Setting] ([Code], [Title], [Value], [IsHidden]) " +
                  "VALUES (59, 'CertifiedProviderLink', 'https://go.s1cloud.net/login', 0); " +
                  "INSERT INTO [main].[Setting] ([Code], [Title], [Value], [IsHidden]) " +
                  "SELECT  60, 'CertifiedProviderEmail', '', 0; " +
 "INSERT INTO [main].[Setting] ([Code], [Title], [Value], [IsHidden]) " +
                  "SELECT  61, 'CertifiedProviderPassword', '', 1; " +
                "COMMIT;";
            ExecuteSlq(sql);
        }

        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
