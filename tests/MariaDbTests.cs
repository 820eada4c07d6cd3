using System;
using System.Data;
using System.Linq;
using BaseLibrary.CDataContext.CAttribute;
using SqlSugar;
using DbType = SqlSugar.DbType;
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

        [Fact]
        public void Job06_ProcedureIsCreatedAndCalledWithOutputParameters()
        {
            var module = new AddNumbers { A = 2, B = 5 };
            DC.CheckModule(module);
            var rows = DC.GetListByModule(module);
            Assert.Equal(new object[] { 7, 2 }, new object[] { module.Total, rows.Count });
            Assert.Equal(new[] { 7, 10 }, DC.GetListByModule<int>(new AddNumbers { A = 2, B = 5 }));

            DC.CheckModule(new MultiplyNumbers());
            var changed = new AddNumbers { A = 3, B = 4 };
            DC.GetListByModule(changed);
            Assert.Equal(12, changed.Total);
        }
    }

    public class AddNumbers : CSqlModule
    {
        [SqlModuleParam(Att_Direction = ParameterDirection.Input)]
        public int A { get; set; }

        [SqlModuleParam(Att_Direction = ParameterDirection.Input)]
        public int B { get; set; }

        [SqlModuleParam(Att_Direction = ParameterDirection.Output)]
        public int Total { get; set; }

        public override string SqlInMySql => "BEGIN SET Total = A + B; SELECT A + B UNION ALL SELECT A * B; END";
    }

    /// <summary>The same procedure with another body.</summary>
    [SqlModule(Att_Name = "AddNumbers")]
    public class MultiplyNumbers : AddNumbers
    {
        public override string SqlInMySql => "BEGIN SET Total = A * B; END";
    }
}
