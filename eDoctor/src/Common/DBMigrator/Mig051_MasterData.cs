/*
 * Migration 51, in one transaction, adds the bit columns isDeliverable and medOpinionRequired to
 * MDMedicine. It also sets the LastUpdate of the MasterDataUpdate row for 'Medicine' to a fixed
 * timestamp. Down only prints a message.
 */
using eDoctor.Repositories;
using FluentMigrator;
using System;

namespace eDoctor.Common.DBMigrator
{
    [Migration(51)]
    public class Mig051_MasterData : MigrationExecuter
    {
        public override void Up()
        {
            string sql =
                "BEGIN TRANSACTION; " +
                    "ALTER TABLE MDMedicine ADD COLUMN isDeliverable bit; " +
                    "ALTER TABLE MDMedicine ADD COLUMN medOpinionRequired bit;\n " +
                    "UPDATE [main].[MasterDataUpdate] \r\nSET  LastUpdate =  '1999-09-09 19:24:54'\r\nWHERE MasterDataTable = 'Medicine'; " +
                "COMMIT;";
            ExecuteSlq(sql);
        }

        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
