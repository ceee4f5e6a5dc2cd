/*
 * Migration 5 runs three SQL updates. It removes the text &xd; from medicine form descriptions,
 * and the carriage-return entity &#xd; from active-substance descriptions and codes. Down only
 * prints a message.
 */
using eDoctor.Repositories;
using FluentMigrator;
using System;

namespace eDoctor.Common.DBMigrator
{
    [Migration(5)]
    public class Mig005_MasterData : MigrationExecuter
    {
        public override void Up()
        {
            Execute.Sql("UPDATE mdmedicineform SET description = replace(description,'&xd;','');");
            Execute.Sql("UPDATE mdactivesubstance SET description = replace(description, '&#xd;', '');");
            Execute.Sql("UPDATE mdactivesubstance SET code = replace(code, '&#xd;', '');");
        }

        public override void Down()
        {
            Console.WriteLine("Nothing to do for downgrade");
        }
    }
}
