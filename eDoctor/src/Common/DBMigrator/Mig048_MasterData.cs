/*
 * Migration 48 uses the inherited ExecuteSlq to append the text KEPPAButton, including its
 * trailing comma, to the Value of the Setting row with Code 54. Down only prints a message.
 */
using eDoctor.Repositories;
using FluentMigrator;
using System;

namespace eDoctor.Common.DBMigrator
{
    [Migration(48)]
    public class Mig048_MasterData : MigrationExecuter
    {
        public override void Up()
        {
            string sql = "Update Setting Set Value  = Value ||'KEPPAButton,' WHERE Setting.Code =\"54\"";
            ExecuteSlq(sql);
        }

        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
