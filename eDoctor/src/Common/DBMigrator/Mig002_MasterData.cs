/*
 * Migration 2: Up runs the DB\MDTablesCreate.txt script through the inherited ExecuteScript. Down
 * only prints a message and changes nothing.
 */
using eDoctor.Repositories;
using FluentMigrator;
using System;

namespace eDoctor.Common.DBMigrator
{
    [Migration(2)]
    public class Mig002_MasterData : MigrationExecuter
    {
        public override void Up()
        {
            ExecuteScript("DB\\MDTablesCreate.txt");
        }

        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
