/*
 * Migration 4 builds a connection string to DB\MDDataUnc.db in the executing assembly's folder. It
 * passes that string, the context's encryption password and this migration's number to
 * DBInstaller.importFromMDDatabase. Down only prints a message.
 */
using eDoctor.Repositories;
using FluentMigrator;
using System;
using System.IO;
using System.Reflection;

namespace eDoctor.Common.DBMigrator
{
    [Migration(4)]
    public class Mig004_MasterData : MigrationExecuter
    {
        public override void Up()
        {
            string con = @"data source=" + Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\DB\\MDDataUnc.db;Password=;";
            DBInstaller.importFromMDDatabase(con, EDoctorContext.GetDBEncryptionPassword(), 4);
        }

        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
