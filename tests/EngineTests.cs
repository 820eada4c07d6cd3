/*
 * Holds the feature tests shared by every database engine. xUnit makes a new instance for each
 * test, so the constructor and Dispose bracket each one: DropAll clears leftovers, a fresh
 * TestContext is built with its own log file and local-settings path, and its schema is checked;
 * afterwards the context is disposed and DropAll runs again. Subclasses supply the provider, a
 * good and a bad connection string and the SQL each engine writes differently. ServerTests takes
 * its strings from the shared server settings and turns DropAll into a list of drop statements run
 * through a separate context. Tests read the log through Logged to see the errors and SQL the
 * context wrote.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using BaseLibrary.CDataContext.ConnectionSetting;
using BaseLibrary.CDataContext.CSource;
using BaseLibrary.ClassLibrary.EAFLog;
using SqlSugar;
using DbType = SqlSugar.DbType;
using Xunit;

namespace BaseLibrary.CDataContext.Tests
{
    /// <summary>
    /// One test a feature, run on each engine that offers it: each engine's class gives the connection
    /// and its own SQL, and cleans up what the test made.
    /// </summary>
    public abstract class EngineTests : IDisposable
    {
        /// <summary>
        /// A new GUID per instance gives each test its own log file.
        /// </summary>
        protected readonly string LogFile = Path.Combine(Path.GetTempPath(), "backend-log-" + Guid.NewGuid().ToString("N") + ".txt");
        protected readonly TestContext DC;

        protected EngineTests()
        {
            // Runs before DC exists, so overrides cannot use DC; ServerTests opens its own context
            // instead.
            DropAll();
            // A random local-settings path keeps another test's rename files from applying to this
            // context.
            DC = new TestContext(Provider, ConnectionString) { Log = new Log(LogFile), Local_Set_Path = Path.Combine(Path.GetTempPath(), "backend-local-" + Guid.NewGuid().ToString("N")) };
            // Creates the tables TestContext maps; VersionStepsRunOnceAndAreRecorded shows this
            // call also applies registered version steps.
            DC.CheckAllSchema();
        }

        protected abstract DbType Provider { get; }
        protected abstract string ConnectionString { get; }
        /// <summary>
        /// A string in the right format that must fail to connect; ServerTests makes one by
        /// appending text to the password.
        /// </summary>
        protected abstract string BadConnectionString { get; }
        /// <summary>Makes a trigger named trg_person on Person.</summary>
        protected abstract string[] TriggerSql { get; }
        /// <summary>Makes Gadget with Weight as text and without Stock.</summary>
        protected abstract string OldGadgetSql { get; }
        /// <summary>The catalogue's name of an int column's type.</summary>
        protected abstract string IntegerType { get; }
        /// <summary>
        /// When false, the class-file test expects CreateClassFile to throw NotSupportedException
        /// instead of writing view classes.
        /// </summary>
        protected virtual bool ListsViews => true;

        /// <summary>
        /// Returns an empty string before anything is logged, so Contains checks do not fail on a
        /// missing file.
        /// </summary>
        protected string Logged => File.Exists(LogFile) ? File.ReadAllText(LogFile) : "";

        /// <summary>Drops what the tests make, on a server shared by them.</summary>
        protected virtual void DropAll()
        {
        }

        public void Dispose()
        {
            // DC is released first; DropAll then works through a context of its own.
            DC.Dispose();
            DropAll();
        }

        /// <summary>
        /// Ages 31, 12, 25 and 70 sum to 138 and average 34.5, three are over 18, and only Ann has
        /// Born set; the query, pager and view tests rely on these figures.
        /// </summary>
        protected Person[] AddPeople()
        {
            var people = new[]
            {
                new Person { Name = "Ann", Age = 31, Active = true, Rank = 1, Born = new DateTime(1990, 5, 6, 7, 8, 9) },
                new Person { Name = "Bob", Age = 12 },
                new Person { Name = "Cid", Age = 25, Active = true, Rank = 3 },
                new Person { Name = "Dora", Age = 70, Rank = 2 }
            };
            // Saving the array gives each Person the Id the database assigned.
            DC.Save(people);
            return people;
        }

        [Fact]
        public void ContextOpensPooledConnections()
        {
            // This overload takes a SqlSugar ConnectionConfig; the second context below uses the
            // provider-and-string overload.
            using (var dc = new DataContext(new ConnectionConfig { DbType = Provider, ConnectionString = ConnectionString }))
            {
                Assert.True(dc.ConnTest);
                IDbConnection dropped;
                using (DBConn conn = dc.OpenConn())
                {
                    // The underlying ADO connection is kept so its state can be checked after the
                    // DBConn is disposed.
                    dropped = conn.Conn.Ado.Connection;
                    Assert.Equal(ConnectionState.Open, dropped.State);
                }
                // The pool drops idle connections on its next check, each second.
                Thread.Sleep(2500);
                // Sleeping 2.5 seconds spans at least two pool checks after the connection was
                // handed back.
                Assert.Equal(ConnectionState.Closed, dropped.State);
            }
            using (var bad = new DataContext(Provider, BadConnectionString))
            {
                Assert.False(bad.ConnTest);
                // With a failing connection OpenConn returns null rather than throwing.
                Assert.Null(bad.OpenConn());
            }
        }

        [Fact]
        public void CheckTableCreatesSeedsAndAltersTables()
        {
            // On a missing table CheckTable is expected to create Gadget and insert one row
            // labelled starter.
            DC.CheckTable(new Gadget());
            Assert.Equal("starter", DC.GetList<Gadget>("select * from Gadget").Single().Label);

            DC.RunSql("drop table Gadget");
            DC.RunSql(OldGadgetSql);
            DC.RunSql("insert into Gadget(Label, Weight) values({0}, {1})", "old", "12");
            // The second check must turn Weight into an integer column, keeping the text "12" as
            // 12, and add Stock with default 7, which the existing row then takes.
            DC.CheckTable(new Gadget());

            CSYS_TableColumn[] columns = DC.GetColumns("Gadget");
            // Compared ignoring case because catalogues report type names in their own case.
            Assert.Equal(IntegerType, columns.Single(c => c.ColumnName.Equals("Weight", StringComparison.OrdinalIgnoreCase)).ColumnDataType, ignoreCase: true);
            Assert.Contains("7", columns.Single(c => c.ColumnName.Equals("Stock", StringComparison.OrdinalIgnoreCase)).DefaultValue);
            Gadget old = DC.GetList<Gadget>("select * from Gadget").Single();
            Assert.Equal(new object[] { "old", 12, 7 }, new object[] { old.Label, old.Weight, old.Stock });
        }

        [Fact]
        public void LocalSetFileRenamesTableAndColumn()
        {
            string dir = Path.Combine(Path.GetTempPath(), "backend-local-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Person.local maps the Person class to table persons, Name to column FullName and Id
            // to column PersonId.
            File.WriteAllText(Path.Combine(dir, "Person.local"), "{\"TableNameInDB\":\"persons\",\"localColumns\":[{\"ColumnName\":\"Name\",\"ColumnNameInDB\":\"FullName\"},{\"ColumnName\":\"Id\",\"ColumnNameInDB\":\"PersonId\"}]}");
            using (var dc = new TestContext(Provider, ConnectionString) { Local_Set_Path = dir })
            {
                dc.CheckTable(new Person());
                var ann = new Person { Name = "Ann", Age = 31 };
                dc.Save(ann);
                // An Id of 1 shows the identity value from PersonId was read back into Id.
                Assert.Equal(1, ann.Id);
                Assert.Equal("Ann", dc.GetList<string>("select FullName from persons").Single());
                // The LINQ query on dc.Person must run against persons and FullName as well.
                Assert.Equal("Ann", dc.Person.FirstOrDefault(c => c.Age == 31).Name);
            }
        }

        [Fact]
        public void ViewIsCreatedAndRead()
        {
            AddPeople();
            // Bob, aged 12, is the one person the view leaves out.
            DC.CheckView(new Adult());
            // Passing null as the filter reads every row, ordered by Name.
            Assert.Equal(new[] { "Ann", "Cid", "Dora" }, DC.Adult.GetData(null, "Name").Select(c => c.Name));
            Assert.Equal("Cid", DC.Adult.Where(c => c.Name != "Ann").OrderBy(c => c.Name).FirstOrDefault().Name);
            var names = new List<string>();
            // The filter and order are raw SQL text; Name desc puts Dora before Cid.
            DC.Adult.Reader(c => names.Add(c.Name), "Name <> 'Ann'", "Name desc");
            Assert.Equal(new[] { "Dora", "Cid" }, names);
        }

        [Fact]
        public void VersionStepsRunOnceAndAreRecorded()
        {
            AddPeople();
            int actions = 0;
            var raised = new List<int>();
            DC.OnUpdatedDataVersion = raised.Add;
            // Version 2 is registered before version 1, yet raised is [1, 2], so steps run in
            // ascending version order.
            DC.List_Update_Sql.Add(2, new VersionSql(() => actions++));
            DC.List_Update_Sql.Add(1, new VersionSql("update Person set Age = Age + 1"));
            DC.CheckAllSchema();
            // The second call must run nothing: Ann goes from 31 to 32, not 33, and the action
            // counter stays at 1.
            DC.CheckAllSchema();
            Assert.Equal(32, DC.Person.FirstOrDefault(c => c.Name == "Ann").Age);
            Assert.Equal(1, actions);
            Assert.Equal(new[] { 1, 2 }, raised);
            Assert.Equal(2, DC.GetDBVersion());
            Assert.Equal(2, DC.GetUpdateVersion());
        }

        [Fact]
        public void SaveInsertsUpdatesAndDeletes()
        {
            Person[] people = AddPeople();
            // Each saved Person has an Id and no pending change.
            Assert.All(people, p => Assert.True(p.Id > 0 && !p.IsChange()));
            people[1].Age = 13;
            DC.Save(people[1]);
            DC.Delete(people[2]);
            DC.Person.AddAndSave(new Person { Name = "Eve", Age = 50 });
            // Cid is gone, Bob is updated to 13 and Eve is added with the next Id.
            Assert.Equal(new[] { "Ann31", "Bob13", "Dora70", "Eve50" }, DC.Person.OrderBy(c => c.Id).ToList().Select(c => c.Name + c.Age));
            Assert.Equal(new DateTime(1990, 5, 6, 7, 8, 9), DC.Person.FirstOrDefault(c => c.Name == "Ann").Born);

            people[3].Id += 100;
            DC.Save(people[3]);
            // Renamed maps to the table people, as the query below shows.
            DC.CheckTable(new Renamed());
            var nameless = new Renamed { Id = 2, Note = "not stored" };
            // Note is not stored, so the row saved here holds only Id 2; deleting it leaves people
            // empty.
            DC.Save(nameless);
            DC.Delete(nameless);
            Assert.Empty(DC.GetList("select * from people"));
        }

        [Fact]
        public void TableSavesItsRowsAndIsEmptied()
        {
            AddPeople();
            // ToTable returns a list whose edits, Delete marks and Add calls the argument-less
            // DC.Save writes in one go.
            List<Person> rows = DC.Person.ToTable();
            rows[0].Age = 99;
            rows[1].Delete();
            DC.Person.Add(new Person { Name = "Eve", Age = 50 });
            DC.Save();
            // Four rows: Bob deleted and Eve added.
            Assert.Equal(4, DC.Person.Length);
            Assert.Equal(new[] { "Ann99", "Cid25", "Dora70", "Eve50" }, DC.Person.OrderBy(c => c.Id).ToList().Select(c => c.Name + c.Age));
            // Delete on a filtered query returns the number of rows removed, here Eve's one row.
            Assert.Equal(1, DC.Person.Where(c => c.Name == "Eve").Delete());
            DC.Person.Truncate();
            Assert.Equal(0, DC.Person.Count());
        }

        [Fact]
        public void SavingAListIsOneTransaction()
        {
            // Gadget has no table, so the whole list fails and Ann's insert is rolled back,
            // leaving no rows.
            Assert.ThrowsAny<Exception>(() => DC.Save(new List<CEntity> { new Person { Name = "Ann", Age = 31 }, new Gadget { Label = "no table" } }));
            Assert.Equal(0, DC.Person.Count());
            DC.Save(new List<Person> { new Person { Name = "Ann", Age = 31 }, new Person { Name = "Bob", Age = 12 } });
            Assert.Equal(2, DC.Person.Count());
            // A failing Gadget delete likewise keeps the Person delete from taking effect.
            Assert.ThrowsAny<Exception>(() => DC.Delete(new List<CEntity> { DC.Person.FirstOrDefault(), new Gadget() }));
            Assert.Equal(2, DC.Person.Count());
            DC.Delete(DC.Person.ToList());
            Assert.Equal(0, DC.Person.Count());
        }

        [Fact]
        public void RawSqlTakesPlaceholdersAsParameters()
        {
            AddPeople();
            // Placeholders become parameters; RunSql returns the rows changed, here Bob's one row.
            Assert.Equal(1, DC.RunSql("update Person set Age = {0} where Name = {1}", 40, "Bob"));
            Assert.Equal(40, DC.GetList<Person>("select * from Person where Name = {0}", "Bob").Single().Age);
            // Placeholders may come in any order and skip arguments: {2} is 40, {0} is "Bob" and
            // "unused" is never bound.
            Assert.Equal("Bob", DC.GetList<string>("select Name from Person where Age = {2} and Name = {0}", "Bob", "unused", 40).Single());
            // The untyped GetList returns each row as a set of column values; one column is
            // selected here.
            Assert.Equal("Bob", DC.GetList("select Name from Person where Age = {0}", 40).Single().Values.Single());
            var names = new List<string>();
            // Bob's age is now 40, so those over 30 ordered by age are Ann 31, Bob 40 and Dora 70.
            DC.Reader<Person>(p => names.Add(p.Name), "select * from Person where Age > {0} order by Age", 30);
            Assert.Equal(new[] { "Ann", "Bob", "Dora" }, names);
            object first = null;
            // Only the first row reaches the callback: of Bob and Dora, ordered by name, Bob.
            DC.ReaderFirst(row => first = row.Values.Single(), "select Name from Person where Name like {0} order by Name", "%o%");
            Assert.Equal("Bob", first);
            // A failing statement returns -1 and logs its error instead of throwing.
            Assert.Equal(-1, DC.RunSql("update NoSuchTable set x = 1"));
            Assert.Contains("NoSuchTable", Logged, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void QueryBuilderFiltersSortsAndAggregates()
        {
            AddPeople();
            // Over 18 by age descending: Dora 70, Ann 31, Cid 25.
            Assert.Equal(new[] { "Dora", "Ann", "Cid" }, DC.Person.Where(c => c.Age > 18).OrderByDescending(c => c.Age).ToArray().Select(c => c.Name));
            Assert.Equal(new[] { "Bob", "Dora" }, DC.Person.Where(c => c.Name == "Bob").Or(c => c.Name == "Dora").OrderBy(c => c.Name).GetData().Select(c => c.Name));
            Assert.Equal(new[] { "Bob", "Dora" }, DC.Person.Like(c => c.Name, "o").OrderBy("Name").ToList().Select(c => c.Name));
            Assert.Equal(new[] { "Ann", "Cid" }, DC.Person.Between(c => c.Age, 20, 40).OrderBy(c => c.Name).ToList().Select(c => c.Name));
            // Active is true for Ann and Cid and false for the rest, so two distinct values.
            Assert.Equal(2, DC.Person.GetQuery().SelectFields(c => c.Active).Distinct().ToList().Count);
            Person named = DC.Person.SelectFields(c => new { c.Name }).FirstOrDefault(c => c.Age < 18);
            // Only Name is loaded, so Age stays 0 even though Bob is 12.
            Assert.Equal(new object[] { "Bob", 0 }, new object[] { named.Name, named.Age });
            Assert.Equal(3, DC.Person.Count(c => c.Age > 18));
            Assert.Equal(138, DC.Person.Sum(c => c.Age));
            // 138 divided by 4 is 34.5, returned as a decimal.
            Assert.Equal(34.5m, DC.Person.AVG(c => c.Age));
            // Max and Min return untyped values, hence the conversions.
            Assert.Equal(70, Convert.ToInt32(DC.Person.Max(c => c.Age)));
            Assert.Equal(12, Convert.ToInt32(DC.Person.Min(c => c.Age)));
            // All four are over 10; sorted by name into pages of 3, page 2 holds only Dora.
            var page = DC.Person.GetQuery().Where(c => c.Age > 10).OrderBy(c => c.Name).Pager(2, 3);
            Assert.Equal(new object[] { 4, "Dora" }, new object[] { page.TotalCount, page.Rows.Single().Name });
            var read = new List<string>();
            DC.Person.Where("Age < 30").OrderBy(c => c.Age).Reader(c => read.Add(c.Name));
            // Oldest first, so ReaderFirst adds only Dora after Bob and Cid.
            DC.Person.OrderByDescending(c => c.Age).ReaderFirst(c => read.Add(c.Name));
            Assert.Equal(new[] { "Bob", "Cid", "Dora" }, read);
            Assert.Equal(1, DC.Person.Where(c => c.Age < 18).Delete());
            Assert.Equal(3, DC.Person.ToTable().Count);
            DC.RunSql("delete from Person where Name = {0}", "Ann");
            // The data is refreshed after the raw delete and before Length is read; Ann and Bob
            // are gone, so 2 remain.
            DC.Person.GetQuery().RefreshData();
            Assert.Equal(2, DC.Person.Length);
        }

        [Fact]
        public void PagesComeBackWithTheirTotals()
        {
            AddPeople();
            // Page 2 of size 3 over the four people sorted by name holds only Dora, while
            // TotalCount still counts all four.
            var byType = DC.Pager<Person>(2, 3, "Age > 10", "Name");
            Assert.Equal(new object[] { 4, "Dora" }, new object[] { byType.TotalCount, byType.Rows.Single().Name });
            // Over 20 are Ann, Cid and Dora; page 1 of size 2 holds Ann and Cid, and ElementAt(1)
            // reads the second column, Name.
            var byName = DC.Pager("Person", 1, 2, "Age > 20");
            Assert.Equal(new object[] { 3, "Ann", "Cid" }, new object[] { byName.TotalCount, byName.Rows[0].Values.ElementAt(1), byName.Rows[1].Values.ElementAt(1) });
            // The extra filter and order wrap the given select: under 50 by age descending, page 1
            // of size 2 is Ann then Cid.
            Assert.Equal(new[] { "Ann", "Cid" }, DC.PagerSql<Person>(1, 2, "select * from Person", "Age < 50", "Age desc").Rows.Select(c => c.Name));
            // Placeholder arguments follow the empty filter and the order; under 30 are Bob and
            // Cid.
            var bySql = DC.PagerSql(1, 10, "select Name from Person where Age < {0}", "", "Name", 30);
            Assert.Equal(new object[] { 2, "Bob", "Cid" }, new object[] { bySql.TotalCount, bySql.Rows[0].Values.Single(), bySql.Rows[1].Values.Single() });
            // Paging a SqlSugar query directly: page 2 of size 3 over four rows holds one.
            var sugar = DC.Pager(DC.Person.Query, 2, 3);
            Assert.Equal(new object[] { 4, 1 }, new object[] { sugar.TotalCount, sugar.Rows.Count });
            DC.CheckTable(new Renamed());
            DC.Save(new Renamed { Id = 1, Name = "Ann" });
            // The pager must count rows under Renamed's table name, which differs from its class
            // name.
            Assert.Equal(1, DC.Pager<Renamed>(1, 5).TotalCount);
        }

        [Fact]
        public void CatalogueDescribesTablesColumnsAndTriggers()
        {
            // Each engine writes the trg_person trigger in its own dialect.
            foreach (string sql in TriggerSql)
            {
                DC.RunSql(sql);
            }
            Assert.Contains(DC.GetTables(), t => t.TableName.Equals("Person", StringComparison.OrdinalIgnoreCase));
            CSYS_TableColumn id = DC.GetColumns("Person").Single(c => c.ColumnName.Equals("Id", StringComparison.OrdinalIgnoreCase));
            Assert.True(id.IsIndentity && !string.IsNullOrWhiteSpace(id.PrimaryKeyName));
            CSYS_TableColumn name = DC.GetTableColumns("Person").Single(c => c.ColumnName.Equals("Name", StringComparison.OrdinalIgnoreCase));
            // Person's Name is expected nullable, 50 long and indexed.
            Assert.True(name.IsNullAble && name.ColumnDataLength == 50 && !string.IsNullOrWhiteSpace(name.Indexes_Name));
            Assert.Contains(DC.GetTableColumnsAttribute("Person"), a => a.IsPrimaryKey && a.IsIdentity && a.Att_Column.Equals("Id", StringComparison.OrdinalIgnoreCase));
            // A table made by raw SQL has no entity class, so its column types come from the
            // catalogue alone.
            DC.RunSql("create table Priced(Id integer, Label varchar(20), Price decimal(8,2))");
            Assert.Equal(new[] { System.Data.DbType.Int32, System.Data.DbType.String, System.Data.DbType.Decimal }, DC.GetTableColumnsAttribute("Priced").Select(a => a.Att_DataType));
            Assert.Contains(DC.GetTriggers(), t => t.TriggerName == "trg_person" && t.TableName.Equals("Person", StringComparison.OrdinalIgnoreCase));
            // Source exposes DC's catalogue as SqlSugar's DbTableInfo and DbColumnInfo.
            var source = new Source { DC = DC };
            string table = source.GetDbTables().Single(t => t.Name.Equals("Person", StringComparison.OrdinalIgnoreCase)).Name;
            Assert.Contains(source.GetColumns(table), c => c.DbColumnName.Equals("Name", StringComparison.OrdinalIgnoreCase));
        }

        [Fact]
        public void ClassFilesAreWrittenFromTheDatabase()
        {
            string dir = Path.Combine(Path.GetTempPath(), "backend-classes-" + Guid.NewGuid().ToString("N"));
            if (ListsViews)
            {
                DC.CreateClassFile(dir, "Generated");
                Assert.Contains("public class Adult:CViewEnitity", File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "Views")).Single(f => Path.GetFileName(f).Equals("Adult.cs", StringComparison.OrdinalIgnoreCase))), StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                // The Person check below still runs, so table classes are written even when views
                // cannot be listed.
                Assert.Throws<NotSupportedException>(() => DC.CreateClassFile(dir, "Generated"));
            }
            // File names are matched ignoring case because engines report table names in their own
            // case.
            string person = File.ReadAllText(Directory.GetFiles(Path.Combine(dir, "Tables")).Single(f => Path.GetFileName(f).Equals("Person.cs", StringComparison.OrdinalIgnoreCase)));
            Assert.Contains("namespace Generated.Tables", person);
            Assert.Contains("IsPrimaryKey=true", person);
            Assert.Contains("public Int32 Age { get; set; }", person, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void ViewIsCreatedAgainWhenItsSqlChanges()
        {
            AddPeople();
            // Minor is expected to rebuild the Adult view with other SQL; afterwards Adult returns
            // only Bob.
            DC.CheckView(new Minor());
            Assert.Equal(new[] { "Bob" }, DC.GetList<string>("select Name from Adult"));
        }
    }

    /// <summary>An engine on a server that test.sh starts, reached through the settings.</summary>
    public abstract class ServerTests : EngineTests
    {
        protected override string ConnectionString => Settings.Server(Provider).Connection;

        protected override string BadConnectionString
        {
            get
            {
                Conn conn = Settings.Server(Provider);
                // Appending to the password keeps the string valid but makes login fail.
                conn.LoginPass += "wrong";
                return conn.Connection;
            }
        }

        /// <summary>Drops what the tests make, on the server they share.</summary>
        protected abstract string[] DropSql { get; }

        protected override void DropAll()
        {
            // A separate context is used because this runs before DC exists and again after it is
            // disposed.
            using (var dc = new DataContext(Settings.Server(Provider)))
            {
                foreach (string sql in DropSql)
                {
                    // RunSql returns -1 instead of throwing, so a failing drop does not stop the
                    // rest.
                    dc.RunSql(sql);
                }
            }
        }
    }
}
