/*
 * Migration 15: Up runs the DB\UpdateScript4.8.1.0.txt script through the inherited ExecuteScript.
 * Down only prints a message and changes nothing.
 */
using eDoctor.Repositories;
using FluentMigrator;
using System;

namespace eDoctor.Common.DBMigrator
{
    [Migration(15)]
    public class Mig015_MasterData : MigrationExecuter
    {
        public override void Up()
        {
            ExecuteScript("DB\\UpdateScript4.8.1.0.txt");
        }

        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
