/*
 * Migration 7 builds a connection string to DB\DBUpdate1_Unc.db in the executing assembly's
 * folder. It passes that string, the context's encryption password and this migration's number to
 * DBInstaller.importFromMDDatabase. Down only prints a message.
 */
using eDoctor.Repositories;
using FluentMigrator;
using System;
using System.IO;
using System.Reflection;

namespace eDoctor.Common.DBMigrator
{
    [Migration(7)]
    public class Mig007_MasterData : MigrationExecuter
    {
        public override void Up()
        {
            string con = @"data source=" + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\DB\\DBUpdate1_Unc.db;Password=;";
            DBInstaller.importFromMDDatabase(con, EDoctorContext.GetDBEncryptionPassword(), 7);
        }

        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
