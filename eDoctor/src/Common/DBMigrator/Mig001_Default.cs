using eDoctor.Repositories;
using FluentMigrator;
using System;

namespace eDoctor.Common.DBMigrator
{
    [Migration(1)]
    public class Mig001_Default : MigrationExecuter
    {
        public override void Up()
        {
            // Runs the default schema script and then the ICD-10 script, as migration 1 at the
            // start of the upgrade sequence.
            ExecuteScript("DB\\DefaultScript.txt");
            ExecuteScript("DB\\updateIcd10.txt");
        }

        /// <summary>
        /// Downgrade only logs; none of these migrations can be rolled back.
        /// </summary>
        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
