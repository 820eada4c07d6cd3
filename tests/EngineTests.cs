using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using BaseLibrary.CDataContext.CSource;
using BaseLibrary.ClassLibrary.EAFLog;
using SqlSugar;
using DbType = SqlSugar.DbType;
using Xunit;

namespace BaseLibrary.CDataContext.Tests
{
    /// <summary>
    /// One test a job, run on each engine that offers it: each engine's class gives the connection
    /// and its own SQL, and cleans up what the test made.
    /// </summary>
    public abstract class EngineTests : IDisposable
    {
        protected readonly string LogFile = Path.Combine(Path.GetTempPath(), "backend-log-" + Guid.NewGuid().ToString("N") + ".txt");
        protected readonly TestContext DC;

        protected EngineTests()
        {
            DropAll();
            DC = new TestContext(Provider, ConnectionString) { Log = new Log(LogFile) };
            DC.CheckAllSchema();
        }

        protected abstract DbType Provider { get; }
        protected abstract string ConnectionString { get; }
        protected abstract string BadConnectionString { get; }
        /// <summary>Makes a trigger named trg_person on Person.</summary>
        protected abstract string[] TriggerSql { get; }
        /// <summary>Makes Gadget with Weight as text and without Stock.</summary>
        protected abstract string OldGadgetSql { get; }
        /// <summary>The catalogue's name of an int column's type.</summary>
        protected abstract string IntegerType { get; }
        protected virtual bool ListsViews => true;

        protected string Logged => File.Exists(LogFile) ? File.ReadAllText(LogFile) : "";

        /// <summary>Drops what the tests make, on a server shared by them.</summary>
        protected virtual void DropAll()
        {
        }

        public void Dispose()
        {
            DC.Dispose();
            DropAll();
        }

        protected Person[] AddPeople()
        {
            var people = new[]
            {
                new Person { Name = "Ann", Age = 31, Active = true, Rank = 1 },
                new Person { Name = "Bob", Age = 12 },
                new Person { Name = "Cid", Age = 25, Active = true, Rank = 3 },
                new Person { Name = "Dora", Age = 70, Rank = 2 }
            };
            DC.Save(people);
            return people;
        }

        [Fact]
        public void Job02_ContextOpensPooledConnections()
        {
            using (var dc = new DataContext(new ConnectionConfig { DbType = Provider, ConnectionString = ConnectionString }))
            {
                Assert.True(dc.ConnTest);
                using (DBConn conn = dc.OpenConn())
                {
                    Assert.Equal(ConnectionState.Open, conn.Conn.Ado.Connection.State);
                }
                Assert.Equal(Provider == DbType.Sqlite ? 1 : 10, dc.MaxConnCount);
            }
            using (var bad = new DataContext(Provider, BadConnectionString))
            {
                Assert.False(bad.ConnTest);
                Assert.Null(bad.OpenConn());
            }
        }

        [Fact]
        public void Job04_CheckTableCreatesSeedsAndAltersTables()
        {
            DC.CheckTable(new Gadget());
            Assert.Equal("starter", DC.GetList<Gadget>("select * from Gadget").Single().Label);

            DC.RunSql("drop table Gadget");
            DC.RunSql(OldGadgetSql);
            DC.RunSql("insert into Gadget(Label, Weight) values({0}, {1})", "old", "12");
            DC.CheckTable(new Gadget());

            CSYS_TableColumn[] columns = DC.GetColumns("Gadget");
            Assert.Equal(IntegerType, columns.Single(c => c.ColumnName.Equals("Weight", StringComparison.OrdinalIgnoreCase)).ColumnDataType, ignoreCase: true);
            Assert.Contains("7", columns.Single(c => c.ColumnName.Equals("Stock", StringComparison.OrdinalIgnoreCase)).DefaultValue);
            Gadget old = DC.GetList<Gadget>("select * from Gadget").Single();
            Assert.Equal(new object[] { "old", 12, 7 }, new object[] { old.Label, old.Weight, old.Stock });
        }
    }
}
