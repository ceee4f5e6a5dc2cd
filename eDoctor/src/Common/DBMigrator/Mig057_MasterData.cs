/*
 * Migration 57 adds setting 62, LicenseExpiration, and setting 63, CustomerID with Value '-1', in
 * one transaction. Down only prints a message.
 */
using eDoctor.Repositories;
using FluentMigrator;
using System;

namespace eDoctor.Common.DBMigrator
{
    [Migration(57)]
    public class Mig057_MasterData : MigrationExecuter
    {
        public override void Up()
        {
            // Each insert is guarded by WHERE NOT EXISTS on its code, so a rerun, or a row added
            // earlier, keeps its current value. The verbatim string doubles quote marks to produce
            // SQL quoted identifiers, and the line starting with -- is a SQL comment.
            string sql =
                @"BEGIN TRANSACTION;
                                -- New setting
                                INSERT INTO ""main"".""Setting"" (""Code"", ""Title"", ""Value"", ""IsHidden"")
                                SELECT  62, 'LicenseExpiration', '', 0
                                WHERE NOT EXISTS (SELECT 1 FROM ""main"".""Setting"" WHERE ""Setting"".""Code"" = 62);
                                INSERT INTO ""main"".""Setting"" (""Code"", ""Title"", ""Value"", ""IsHidden"")
                                SELECT  63, 'CustomerID', '-1', 0
                                WHERE NOT EXISTS (SELECT 1 FROM ""main"".""Setting"" WHERE ""Setting"".""Code"" = 63);
                                COMMIT;";
            ExecuteSlq(sql);
        }

        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
