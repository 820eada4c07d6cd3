using System;
using System.Linq;
using SqlSugar;
using Xunit;

namespace BaseLibrary.CDataContext.Tests
{
    /// <summary>The MySQL engine's jobs against the MariaDB server that test.sh starts.</summary>
    public class MariaDbTests : EngineTests
    {
        protected override DbType Provider => DbType.MySql;
        protected override string ConnectionString => Settings.Server(DbType.MySql).Connection;
        protected override string BadConnectionString => ConnectionString.Replace("Password=", "Password=wrong");
        protected override string[] TriggerSql => new[] { "create trigger trg_person before insert on Person for each row set new.Age = new.Age" };
        protected override string OldGadgetSql => "create table Gadget(Id int not null auto_increment primary key, Label varchar(30), Weight varchar(10))";
        protected override string IntegerType => "int";
        protected override bool ListsViews => false;

        protected override void DropAll()
        {
            using (var dc = new DataContext(Settings.Server(DbType.MySql)))
            {
                dc.RunSql("drop view if exists Adult");
                dc.RunSql("drop procedure if exists AddNumbers");
                dc.RunSql("drop procedure if exists ModulePager");
                dc.RunSql("drop table if exists Person, Gadget, DataSource_Version, persons");
            }
        }
    }
}
