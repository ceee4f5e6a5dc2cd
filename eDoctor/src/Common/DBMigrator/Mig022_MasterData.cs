using eDoctor.Repositories;
using FluentMigrator;
using System;

namespace eDoctor.Common.DBMigrator
{
    [Migration(22)]
    public class Mig022_MasterData : MigrationExecuter
    {
        public override void Up()
        {
            // Runs the bundled update script; the migration number, not the file name, sets its
            // order.
            ExecuteScript("DB\\UpdateScript4.10.0.0MOBILE.txt");
        }

        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
