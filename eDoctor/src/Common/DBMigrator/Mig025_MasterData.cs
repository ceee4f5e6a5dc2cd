/*
 * Migration 25: Up runs the DB\UpdateScript4.11.0.0.MyDATA.txt script through the inherited
 * ExecuteScript. Down only prints a message and changes nothing.
 */
using eDoctor.Repositories;
using FluentMigrator;
using System;

namespace eDoctor.Common.DBMigrator
{
    [Migration(25)]
    public class Mig025_MasterData : MigrationExecuter
    {
        public override void Up()
        {
            ExecuteScript("DB\\UpdateScript4.11.0.0.MyDATA.txt");
        }

        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
