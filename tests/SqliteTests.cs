using System;
using System.IO;
using System.Linq;
using SqlSugar;
using Xunit;

namespace BaseLibrary.CDataContext.Tests
{
    /// <summary>The jobs on a SQLite file in the temp folder, and the rules they rest on.</summary>
    public class SqliteTests : EngineTests
    {
        private string file;

        protected override DbType Provider => DbType.Sqlite;
        protected override string ConnectionString => "Data Source=" + (file ??= Settings.NewSqliteFile());
        protected override string BadConnectionString => "Data Source=/no/such/folder/x.db";
        protected override string[] TriggerSql => new[] { "create trigger trg_person after insert on Person begin update Person set Age = Age where Id = new.Id; end" };
        protected override string OldGadgetSql => "create table Gadget(Id integer primary key autoincrement, Label Text(30), Weight Text)";
        protected override string IntegerType => "Integer";
    }
}
