/*
 * Runs the shared engine tests against MariaDB through the MySQL provider and adds checks only
 * MySQL offers: renamed columns, an index, a decimal size and explicit MySQL types on Herb, a
 * same-named table in another database, tinyint mapping, a second view, and stored procedures with
 * output parameters. Herb, AddNumbers and MultiplyNumbers are the entity and module classes those
 * checks build. DropSql removes the tables, views and procedures these tests create, including
 * Gadget in the second database.
 */
using System.Data;
using System.Linq;
using BaseLibrary.CDataContext.CAttribute;
using BaseLibrary.CDataContext.CSource;
using DbType = SqlSugar.DbType;
using Xunit;

namespace BaseLibrary.CDataContext.Tests
{
    /// <summary>The MySQL engine's features against the MariaDB server that test.sh starts.</summary>
    public class MariaDbTests : ServerTests
    {
        protected override DbType Provider => DbType.MySql;
        protected override string[] TriggerSql => new[] { "create trigger trg_person before insert on Person for each row set new.Age = new.Age" };
        protected override string OldGadgetSql => "create table Gadget(Id int not null auto_increment primary key, Label varchar(30), Weight varchar(10))";
        protected override string IntegerType => "int";
        /// <summary>
        /// The class-file test therefore expects NotSupportedException here.
        /// </summary>
        protected override bool ListsViews => false;

        /// <summary>
        /// For a database named shop this gives shop_other, which must already exist on the server.
        /// </summary>
        private string OtherDatabase => Settings.Server(Provider).DataName + "_other";

        protected override string[] DropSql => new[]
        {
            "drop table if exists " + OtherDatabase + ".Gadget",
            "drop view if exists Adult, Youngest",
            "drop procedure if exists AddNumbers",
            "drop procedure if exists ModulePager",
            "drop table if exists Person, Gadget, DataSource_Version, persons, people, Priced, Herb, Typed"
        };

        [Fact]
        public void TablesAndViewsAreMadeUnderTheirMySqlNamesAndTypes()
        {
            DC.CheckTable(new Herb());
            CSYS_TableColumn[] columns = DC.GetColumns("Herb");
            // Columns keep their declared order under their database names, and Memo has none.
            Assert.Equal(new[] { "herb_id", "herb_name", "Price", "Notes", "Level" }, columns.Select(c => c.ColumnName));
            // MySQL reports a primary-key column with the key name PRI.
            Assert.Equal("PRI", columns.Single(c => c.ColumnName == "herb_id").PrimaryKeyName);
            Assert.NotNull(columns.Single(c => c.ColumnName == "herb_name").Indexes_Name);
            // Att_DataLength 8 with Att_DecimalDigit 2 gives decimal(8,2).
            Assert.Equal("decimal(8,2)", DC.GetList<string>("select COLUMN_TYPE from information_schema.COLUMNS where TABLE_SCHEMA = database() and TABLE_NAME = 'Herb' and COLUMN_NAME = 'Price'").Single());
            DC.CheckTable(new Herb());
            // A second check on a table that already matches issues no MODIFY statement.
            Assert.DoesNotContain("MODIFY", Logged);

            // A Gadget table in another database must not count as this database's Gadget:
            // CheckTable still creates and seeds it.
            DC.RunSql("create table " + OtherDatabase + ".Gadget(Other int)");
            DC.CheckTable(new Gadget());
            Assert.Equal("starter", DC.GetList<Gadget>("select * from Gadget").Single().Label);

            DC.RunSql("create table Typed(Flag tinyint, Big bigint, Code char(2))");
            // tinyint maps to sbyte because it is signed, bigint to long and char to string.
            Assert.Equal(new[] { typeof(sbyte), typeof(long), typeof(string) }, DC.GetTableColumnsAttribute("Typed").Select(a => DataTypeCover.ToType(a.Att_DataType)));

            AddPeople();
            DC.CheckView(new Youngest());
            Assert.Equal(new[] { "Bob" }, DC.GetList<string>("select Name from Youngest"));
        }

        [Fact]
        public void ProcedureIsCreatedAndCalledWithOutputParameters()
        {
            var module = new AddNumbers { A = 2, B = 5 };
            DC.CheckModule(module);
            var rows = DC.GetListByModule(module);
            // The output parameter gives Total 7, and the two selected rows come back as the list.
            Assert.Equal(new object[] { 7, 2 }, new object[] { module.Total, rows.Count });
            // Read as int, the rows are the sum 7 and the product 10.
            Assert.Equal(new[] { 7, 10 }, DC.GetListByModule<int>(new AddNumbers { A = 2, B = 5 }));

            // MultiplyNumbers keeps the procedure name AddNumbers, so checking it replaces that
            // procedure's body; calling AddNumbers then gives 3 times 4, 12.
            DC.CheckModule(new MultiplyNumbers());
            var changed = new AddNumbers { A = 3, B = 4 };
            DC.GetListByModule(changed);
            Assert.Equal(12, changed.Total);

            AddPeople();
            // Page 1 of size 3 by name is Ann, Bob and Cid, with all four counted.
            var page = DC.PagerByModule("select Name from Person", "order by Name", 1, 3);
            Assert.Equal(new object[] { 4, "Ann", "Cid" }, new object[] { page.TotalCount, page.Rows[0].Values.Single(), page.Rows[2].Values.Single() });
        }
    }

    /// <summary>Its key, name and index stand under other names; Memo is not in the database; Notes is a longtext and Level a signed tinyint.</summary>
    public class Herb : CEntity
    {
        [DataColumnAttirbute(IsPrimaryKey = true, IsIdentity = true, Att_DataSourceColumnName = "herb_id")]
        public int Id { get; set; }

        [DataColumnAttirbute(Att_DataSourceColumnName = "herb_name", Att_DataLength = 40, Att_ISIndexes = true)]
        public string Name { get; set; }

        /// <summary>
        /// Att_IsInDataBase false keeps Memo out of the table.
        /// </summary>
        [DataColumnAttirbute(Att_IsInDataBase = false)]
        public string Memo { get; set; }

        [DataColumnAttirbute(Att_DataLength = 8, Att_DecimalDigit = 2)]
        public decimal? Price { get; set; }

        [DataColumnAttirbute(Att_DataType_MySql = MySqlConnector.MySqlDbType.LongText)]
        public string Notes { get; set; }

        [DataColumnAttirbute(Att_DataType_MySql = MySqlConnector.MySqlDbType.Byte)]
        public short Level { get; set; }
    }

    /// <summary>
    /// A and B go in and Total comes out; the MySQL body sets Total and also returns two rows.
    /// </summary>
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
