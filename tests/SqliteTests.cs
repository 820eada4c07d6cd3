/*
 * Runs EngineTests against a SQLite file and adds SQLite checks. These cover the schema built from
 * attributes, change tracking with partial updates, row lookup without an identity, copying and
 * reloading, versioned update steps, query translation, paging, the table cache, backup and
 * revert, decimal storage and a failed rebuild. The overridden properties give the SQLite SQL and
 * connection strings the base class uses. The database file path is chosen the first time
 * ConnectionString is read. The assertions expect AddPeople to add Ann, Bob, Cid and Dora in that
 * order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using BaseLibrary.CDataContext.CAttribute;
using SqlSugar;
using Xunit;

namespace BaseLibrary.CDataContext.Tests
{
    /// <summary>The features on a SQLite file in the temp folder, and the rules they rest on.</summary>
    public class SqliteTests : EngineTests
    {
        /// <summary>
        /// Null until ConnectionString is first read; xUnit makes a new instance per test, so each
        /// test gets its own file.
        /// </summary>
        private string file;

        protected override DbType Provider => DbType.Sqlite;
        protected override string ConnectionString => "Data Source=" + (file ??= Settings.NewSqliteFile());
        /// <summary>
        /// Points into a folder that does not exist, so opening it fails.
        /// </summary>
        protected override string BadConnectionString => "Data Source=/no/such/folder/x.db";
        /// <summary>
        /// The trigger writes Age back unchanged, so it alters no data; its effect is only that a
        /// trigger exists on Person.
        /// </summary>
        protected override string[] TriggerSql => new[] { "create trigger trg_person after insert on Person begin update Person set Age = Age where Id = new.Id; end" };
        /// <summary>
        /// Weight is Text here, while Gadget declares it as int; FailedRebuildKeepsTheOldTable also
        /// starts from this table.
        /// </summary>
        protected override string OldGadgetSql => "create table Gadget(Id integer primary key autoincrement, Label Text(30), Weight Text)";
        protected override string IntegerType => "Integer";

        [Fact]
        public void SchemaComesFromPropertiesAttributesAndViews()
        {
            var schema = (DataTableattirbute)new Person().GetSchema();
            Assert.Equal("Person", schema.Att_Name);
            var id = (DataColumnAttirbute)schema.ListColumns.Single(c => c.Att_Column == "Id");
            // The key is expected to be non-null, with its key name made from PK_ and the table
            // name.
            Assert.True(id.IsPrimaryKey && id.IsIdentity && !id.Att_AlowNULL && id.Att_PrimaryKeyName == "PK_Person");
            var name = (DataColumnAttirbute)schema.ListColumns.Single(c => c.Att_Column == "Name");
            // A string column allows NULL; the index name is checked only by its prefix.
            Assert.True(name.Att_AlowNULL && name.Att_DataLength == 50 && name.Att_ISIndexes && name.Att_IndexesName.StartsWith("IX_Person_"));
            Assert.False(((DataColumnAttirbute)schema.ListColumns.Single(c => c.Att_Column == "Age")).Att_AlowNULL);
            Assert.True(((DataColumnAttirbute)schema.ListColumns.Single(c => c.Att_Column == "Rank")).Att_AlowNULL);
            Assert.Equal("people", new Renamed().GetSchema().Att_Name);

            AddPeople();
            var youngest = new Youngest();
            // After CheckView, the schema is expected to hold both SQL texts and the view to use
            // the SQLite one, so only Bob comes back.
            DC.CheckView(youngest);
            var view = (DataViewAttribute)youngest.GetSchema();
            Assert.Equal(new[] { "select Name from Person", "select Name from Person where Age < 18" }, new[] { view.Select_sqlServer, view.Select_sqlSqlite });
            Assert.Equal(new[] { "Bob" }, DC.GetList<string>("select Name from Youngest"));
            var older = new OlderAdult();
            DC.CheckView(older);
            // OlderAdult inherits Id and Name and adds Age; columns are expected base first, each
            // once.
            Assert.Equal(new[] { "Id", "Name", "Age" }, older.GetSchema().ListColumns.Select(c => c.Att_Column));

            DC.CheckTable(new Gadget());
            // CheckTable is expected to write a JSON .local file named after the entity into
            // Local_Set_Path.
            Assert.Contains("\"TableNameInDB\":\"Gadget\"", File.ReadAllText(Path.Combine(DC.Local_Set_Path, "Gadget.local")));
        }

        [Fact]
        public void EntityStatusFollowsChangesAndOnlyChangedColumnsAreWritten()
        {
            var ann = new Person { Name = "Ann", Age = 31 };
            // A new entity reports Insert; after Save it reports None.
            Assert.Equal(EEntityStatus.Insert, ann.GetStatu());
            DC.Save(ann);
            Assert.Equal(EEntityStatus.None, ann.GetStatu());
            ann.Age = 32;
            Assert.True(ann.IsChange());
            // ResetValue restores the values last saved, so Age returns to 31 and no change is
            // left.
            ann.ResetValue();
            Assert.Equal(31, ann.Age);
            Assert.False(ann.IsChange());
            var tagged = new Tagged { Name = "a" };
            // Tagged has a getter-only Display; after SetChanged, ResetValue is still expected to
            // bring Name back to the marked value.
            tagged.SetChanged();
            tagged.Name = "b";
            tagged.ResetValue();
            Assert.Equal("a", tagged.Name);

            // The raw update changes Name behind the entity. Saving after a change to Age alone
            // must write only Age, so the row reads Raw40 and not Ann40.
            DC.RunSql("update Person set Name = 'Raw' where Id = {0}", ann.Id);
            ann.Age = 40;
            DC.Save(ann);
            Assert.Equal("Raw40", DC.Person.ToList().Select(c => c.Name + c.Age).Single());

            // Delete status plus Save removes the row and moves the status to Deleted.
            ann.SetStatu(EEntityStatus.Delete);
            DC.Save(ann);
            Assert.Equal(EEntityStatus.Deleted, ann.GetStatu());
            Assert.Equal(0, DC.Person.Count());
        }

        [Fact]
        public void RowsWithoutIdentityAreFoundByTheirKeyOrEveryColumn()
        {
            // Publisher has a text key and no identity, so update and delete must find the row by
            // Code.
            var press = new Publisher { Code = "p1", Name = "Old" };
            DC.CheckTable(press);
            DC.Save(press);
            press.Name = "New";
            DC.Save(press);
            Assert.Equal("New", DC.GetList<string>("select pub_name from Publisher").Single());
            DC.Delete(press);
            Assert.Empty(DC.GetList("select * from Publisher"));

            // Renamed has no key column, so its row is expected to be found by its stored columns;
            // Name is stored in full_name of table people.
            var renamed = new Renamed { Id = 1, Name = "Ann" };
            DC.CheckTable(renamed);
            DC.Save(renamed);
            renamed.Name = "Anne";
            DC.Save(renamed);
            Assert.Equal("Anne", DC.GetList<string>("select full_name from people").Single());
        }

        [Fact]
        public void EntitiesCopyCloneConvertAndReload()
        {
            Person ann = AddPeople()[0];
            var clone = (Person)ann.Clone();
            // Clone is expected to copy values but leave Id at 0.
            Assert.Equal(new object[] { 0, "Ann", 31 }, new object[] { clone.Id, clone.Name, clone.Age });
            var copy = new Person();
            // CopyTo with true carries Id over; CopyFrom below leaves it at 0.
            ann.CopyTo(copy, true);
            Assert.Equal(ann.Id, copy.Id);
            var from = new Person();
            from.CopyFrom(ann);
            Assert.Equal(new object[] { 0, "Ann" }, new object[] { from.Id, from.Name });
            // SetValue converts the text to each property type, including the nullable int Rank.
            ann.SetValue("Age", "45");
            ann.SetValue("Rank", "7");
            Assert.Equal(new object[] { 45, 7 }, new object[] { ann.Age, ann.Rank });

            DC.RunSql("update Person set Age = 50, Name = 'Anne' where Id = {0}", ann.Id);
            // ReLoad reads the row again and leaves no pending change.
            ann.ReLoad();
            Assert.Equal(new object[] { "Anne", 50, false }, new object[] { ann.Name, ann.Age, ann.IsChange() });
            var adult = DC.Adult.GetData().First();
            // A row read from a view cannot be reloaded, so ReLoad throws.
            Assert.Throws<Exception>(() => adult.ReLoad());
        }

        [Fact]
        public void VersionStepsFollowTheirProviderAndRunBeforeTheCheck()
        {
            // Step 2 is limited to MySql, so its invalid text is skipped on SQLite and step 3
            // brings the version to 3. GetDBVersion(true) is expected to report 1, the step built
            // with true.
            DC.List_Update_Sql.Add(1, new VersionSql("create table Early(Id integer)", true));
            DC.List_Update_Sql.Add(2, new VersionSql("this is not sql") { Provider = new[] { DbType.MySql } });
            DC.List_Update_Sql.Add(3, new VersionSql("insert into Early(Id) values(3)") { Provider = new[] { DbType.Sqlite } });
            DC.CheckAllSchema();
            Assert.Equal(new[] { 1, 3 }, new[] { DC.GetDBVersion(true), DC.GetDBVersion() });
            Assert.Equal(3, DC.GetList<int>("select Id from Early").Single());
        }

        [Fact]
        public void FailingVersionStepStopsUnlessItMayBeIgnored()
        {
            // A failing step that may be ignored does not stop the update: UpdateData returns true
            // and the version moves to 1.
            DC.List_Update_Sql.Add(1, new VersionSql("this is not sql", _CanIgnore: true));
            Assert.True(DC.UpdateData());
            Assert.Equal(1, DC.GetDBVersion());
            DC.List_Update_Sql.Add(2, new VersionSql("neither is this"));
            // Step 2 fails and may not be ignored, so UpdateData returns false, the version stays
            // at 1 and the SQL text is logged.
            Assert.False(DC.UpdateData());
            Assert.Equal(1, DC.GetDBVersion());
            Assert.Contains("neither is this", Logged);
        }

        [Fact]
        public void QueryConditionsJoinAndCompareNulls()
        {
            AddPeople();
            int min = 30;
            // Ordering by Name gives each expected array a fixed order.
            Func<Queryable<Person>, string[]> names = q => q.OrderBy(c => c.Name).ToList().Select(c => c.Name).ToArray();
            // Comparing with null must translate to IS NULL; only Bob has no Rank.
            Assert.Equal(new[] { "Bob" }, names(DC.Person.Where(c => c.Rank == null)));
            Assert.Equal(new[] { "Ann", "Cid", "Dora" }, names(DC.Person.Where(c => c.Rank != null)));
            // A bare bool member and its negation must each translate to a condition.
            Assert.Equal(new[] { "Ann", "Cid" }, names(DC.Person.Where(c => c.Active)));
            Assert.Equal(new[] { "Bob", "Dora" }, names(DC.Person.Where(c => !c.Active)));
            Assert.Equal(new[] { "Ann", "Dora" }, names(DC.Person.Where(c => c.Age > 20 && (c.Name == "Ann" || c.Name == "Dora"))));
            // The captured local min must be read as the value 30.
            Assert.Equal(new[] { "Ann", "Dora" }, names(DC.Person.Where(c => min < c.Age)));
            // The test expects LikeFromLeft with D to keep only Dora and LikeFromRight with b to
            // keep only Bob.
            Assert.Equal(new[] { "Dora" }, names(DC.Person.LikeFromLeft(c => c.Name, "D")));
            Assert.Equal(new[] { "Bob" }, names(DC.Person.LikeFromRight(c => c.Name, "b")));
            // Text conditions chain with Or and Where: Bob, under 18, fails Age > 20; Dora fails
            // both text conditions; Ann and Cid remain.
            Assert.Equal(new[] { "Ann", "Cid" }, names(DC.Person.Where("Age < 30").Or("Name = 'Ann'").Where(c => c.Age > 20)));
        }

        [Fact]
        public void PagingOrdersByTheKeyOrNeedsAnOrder()
        {
            AddPeople();
            // With no order given, Pager sorts by the key, so page 1 of size 1 holds the first row
            // added, Ann.
            Assert.Equal("Ann", DC.Pager<Person>(1, 1).Rows.Single().Name);
            // Raw SQL without an order cannot be paged, so PagerSql throws.
            Assert.Throws<Exception>(() => DC.PagerSql(1, 2, "select * from Person"));
        }

        [Fact]
        public void TableCachesRowsAndRefreshes()
        {
            AddPeople();
            var table = DC.Person;
            // The first ToTable caches four rows; the raw insert below is not seen on the next
            // call.
            Assert.Equal(4, table.ToTable().Count);
            DC.RunSql("insert into Person(Name, Age, Active) values('Eve', 50, 0)");
            Assert.Equal(4, table.ToTable().Count);

            Person dora = table[3];
            // An index past the end returns null instead of throwing.
            Assert.Null(table[9]);
            // Trace: [Ann, Bob, Cid, Dora] becomes [Bob, Cid, Dora], then [Cid, Dora], then [Dora,
            // Cid, Dora]. CreateEntity then adds a row with a null Name, and Fay and Gus follow.
            table.RemoveAt(0);
            Assert.True(table.Remove(table[0]));
            table.Insert(0, dora);
            table.Add(table.CreateEntity());
            table.AddRange(new[] { new Person { Name = "Fay" } });
            // Assigning at index Length appends.
            table[table.Length] = new Person { Name = "Gus" };
            Assert.Contains(dora, table);
            // IndexOf returns the first match, 0, though Dora is also at 2.
            Assert.Equal(0, table.IndexOf(dora));
            Assert.Equal(new[] { "Dora", "Cid", "Dora", null, "Fay", "Gus" }, table.Select(c => c.Name));
            // Plain enumeration gives the same order as the table's own Select.
            Assert.Equal(new[] { "Dora", "Cid", "Dora", null, "Fay", "Gus" }, Enumerable.ToArray(table).Select(c => c.Name));

            // Clear drops the cache, so the next ToTable reloads and sees Eve, five rows in all.
            table.Clear();
            table.ContinueTimeOut = 1;
            Assert.Equal(5, table.ToTable().Count);
            DC.RunSql("insert into Person(Name, Age, Active) values('Fay', 20, 0)");
            // With ContinueTimeOut at 1, the table is expected to refresh by itself; this polls
            // every 100 ms, up to 50 times, about 5 seconds.
            for (int i = 0; i < 50 && table.Length < 6; i++)
            {
                Thread.Sleep(100);
            }
            Assert.Equal(6, table.Length);
        }

        [Fact]
        public void BackupAndRevert()
        {
            AddPeople();
            string backup = Settings.NewSqliteFile();
            Assert.True(DC.Backup(backup));
            DC.RunSql("delete from Person");
            Assert.True(DC.Revert(backup));
            Assert.Equal(4, DC.Person.Count());
            // Reverting from a path where no file was created returns false and leaves the four
            // rows.
            Assert.False(DC.Revert(Settings.NewSqliteFile()));
            Assert.Equal(4, DC.Person.Count());
            Assert.False(DC.Backup("/no/such/folder/backup.db"));

            string created = Settings.NewSqliteFile();
            // createDataBase returns a connection; opening it must leave a non-empty file.
            using (var connection = new CSource.SourceBySQLite().createDataBase("Data Source=" + created))
            {
                connection.Open();
            }
            Assert.True(new FileInfo(created).Length > 0);
        }

        [Fact]
        public void DecimalsAreStoredAsRealNumbersAndReadBack()
        {
            DC.CheckTable(new Herb());
            DC.Save(new Herb { Name = "mint", Price = 1.25m });
            // typeof shows that SQLite stores the decimal as real; reading it back must still give
            // exactly 1.25.
            Assert.Equal("real", DC.GetList<string>("select typeof(Price) from Herb").Single());
            Assert.Equal(1.25m, DC.GetList<Herb>("select * from Herb").Single().Price);
        }

        [Fact]
        public void FailedRebuildKeepsTheOldTable()
        {
            // The old Gadget row has no Code, and StrictGadget requires one, so the rebuild fails;
            // the old table and its row must survive.
            DC.RunSql(OldGadgetSql);
            DC.RunSql("insert into Gadget(Label, Weight) values('old', '12')");
            Assert.ThrowsAny<Exception>(() => DC.CheckTable(new StrictGadget()));
            Assert.Equal("old", DC.GetList<string>("select Label from Gadget").Single());
        }
    }

    /// <summary>Gadget with a required Code that has no value for the rows already there.</summary>
    [DataTableattirbute(Att_Name = "Gadget")]
    public class StrictGadget : CEntity
    {
        [DataColumnAttirbute(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }

        [DataColumnAttirbute(Att_AlowNULL = false)]
        public string Code { get; set; }
    }

    /// <summary>A view class built on another: its schema holds each column once.</summary>
    public class OlderAdult : Adult
    {
        /// <summary>
        /// Added after the inherited Id and Name.
        /// </summary>
        public int Age { get; set; }
    }

    /// <summary>Display has no setter.</summary>
    public class Tagged : CEntity
    {
        /// <summary>
        /// Has no setter, so ResetValue in the status test runs over a property it cannot assign.
        /// </summary>
        public string Display => Name + "!";

        public string Name { get; set; }
    }

    /// <summary>Keyed by a text code; Name is stored as pub_name.</summary>
    public class Publisher : CEntity
    {
        [DataColumnAttirbute(IsPrimaryKey = true, Att_DataLength = 10)]
        public string Code { get; set; }

        [DataColumnAttirbute(Att_DataSourceColumnName = "pub_name")]
        public string Name { get; set; }

        public int? Year { get; set; }
    }
}
