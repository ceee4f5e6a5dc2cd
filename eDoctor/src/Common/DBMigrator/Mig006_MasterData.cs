/*
 * Migration 6: Up runs the DB\ReconstructureDB1.txt script through the inherited ExecuteScript.
 * Down only prints a message and changes nothing.
 */
using eDoctor.Repositories;
using FluentMigrator;
using System;

namespace eDoctor.Common.DBMigrator
{
    [Migration(6)]
    public class Mig006_MasterData : MigrationExecuter
    {
        public override void Up()
        {
            ExecuteScript("DB\\ReconstructureDB1.txt");
        }

        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
