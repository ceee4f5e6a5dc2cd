/*
 * Migration 21: Up runs the DB\UpdateScript4.8.10.0.PORTABLE.txt script through the inherited
 * ExecuteScript. Down only prints a message and changes nothing.
 */
using eDoctor.Repositories;
using FluentMigrator;
using System;

namespace eDoctor.Common.DBMigrator
{
    [Migration(21)]
    public class Mig021_MasterData : MigrationExecuter
    {
        public override void Up()
        {
            ExecuteScript("DB\\UpdateScript4.8.10.0.PORTABLE.txt");
        }

        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
