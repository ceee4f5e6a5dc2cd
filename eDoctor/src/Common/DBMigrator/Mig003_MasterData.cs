/*
 * Migration 3: Up runs the DB\MDTablesInsert.txt script through the inherited ExecuteScript. Down
 * only prints a message and changes nothing.
 */
using eDoctor.Repositories;
using FluentMigrator;
using System;

namespace eDoctor.Common.DBMigrator
{
    [Migration(3)]
    public class Mig003_MasterData : MigrationExecuter
    {
        public override void Up()
        {
            ExecuteScript("DB\\MDTablesInsert.txt");
        }

        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
