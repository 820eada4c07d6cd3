/*
 * Defines the test settings and the entity, view and context classes that the tests map to tables
 * and views. Attributes on properties and classes set the key, identity, length, index, default,
 * stored name and whether a column is stored. View classes give their SQL through Select_Sql
 * overrides. Settings reads server connection values from environment variables, with fallbacks,
 * and makes a new SQLite file path on each call.
 */
using System;
using System.IO;
using BaseLibrary.CDataContext;
using BaseLibrary.CDataContext.CAttribute;
using BaseLibrary.CDataContext.ConnectionSetting;
using SqlSugar;

namespace BaseLibrary.CDataContext.Tests
{
    /// <summary>Where the tests find their databases: MariaDB and PostgreSQL from settings, SQLite in a temp file.</summary>
    public static class Settings
    {
        /// <summary>
        /// Falls back to value only when the variable is unset; a variable set to an empty string
        /// is returned as is.
        /// </summary>
        private static string Env(string name, string value) => Environment.GetEnvironmentVariable(name) ?? value;

        /// <summary>
        /// Returns a new Conn on every call, with host, database, user and password each read from
        /// its own variable.
        /// </summary>
        public static Conn Server(DbType provider) => new Conn
        {
            Provider = provider,
            DataSource = Env("BACKEND_DB_HOST", "localhost"),
            DataName = Env("BACKEND_DB_NAME", "backend_test"),
            LoginName = Env("BACKEND_DB_USER", "backend"),
            LoginPass = Env("BACKEND_DB_PASS", "backend")
        };

        /// <summary>
        /// The GUID formatted with N gives 32 hex digits and no dashes, so each call yields a
        /// distinct path; nothing creates the file here.
        /// </summary>
        public static string NewSqliteFile() => Path.Combine(Path.GetTempPath(), "backend-test-" + Guid.NewGuid().ToString("N") + ".db");
    }

    public class Person : CEntity
    {
        [DataColumnAttirbute(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }

        [DataColumnAttirbute(Att_DataLength = 50, Att_ISIndexes = true)]
        public string Name { get; set; }

        public int Age { get; set; }

        public bool Active { get; set; }

        /// <summary>
        /// Nullable, so the schema test expects this column to allow NULL, while the plain int Age
        /// does not.
        /// </summary>
        public int? Rank { get; set; }

        public DateTime? Born { get; set; }
    }

    public class Adult : CViewEnitity
    {
        public int Id { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Rows with Age 18 or more; Minor below takes the rest, Age &lt; 18, under the same view
        /// name.
        /// </summary>
        public override string Select_Sql() => "select Id, Name from Person where Age >= 18";
    }

    /// <summary>Takes the view name Adult with other SQL.</summary>
    [DataViewAttribute(Att_Name = "Adult")]
    public class Minor : CViewEnitity
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public override string Select_Sql() => "select Id, Name from Person where Age < 18";
    }

    /// <summary>Seeded by OnCreated; Stock has a default.</summary>
    public class Gadget : CEntity
    {
        [DataColumnAttirbute(IsPrimaryKey = true, IsIdentity = true)]
        public int Id { get; set; }

        [DataColumnAttirbute(Att_DataLength = 30)]
        public string Label { get; set; }

        public int Weight { get; set; }

        /// <summary>
        /// The default 7 is set twice: in the attribute for the column, and in the initializer for
        /// new objects in memory.
        /// </summary>
        [DataColumnAttirbute(Att_DefaultValue = "7")]
        public int Stock { get; set; } = 7;

        /// <summary>
        /// The seeded row sets Stock to 7 explicitly, matching the column default.
        /// </summary>
        public override CEntity[] OnCreated() => new CEntity[] { new Gadget { Label = "starter", Weight = 1, Stock = 7 } };
    }

    /// <summary>Stored under other names: the table as people, Name as full_name; no key; Note is not stored.</summary>
    [DataTableattirbute(Att_Name = "people")]
    public class Renamed : CEntity
    {
        public int Id { get; set; }

        [DataColumnAttirbute(Att_DataSourceColumnName = "full_name")]
        public string Name { get; set; }

        [DataColumnAttirbute(Att_IsInDataBase = false)]
        public string Note { get; set; }
    }

    /// <summary>Its SQLite and MySQL text differ from the general one.</summary>
    public class Youngest : CViewEnitity
    {
        public string Name { get; set; }

        public override string Select_Sql() => "select Name from Person";

        /// <summary>
        /// The general text returns every name, while the SQLite and MySQL texts keep only those
        /// under 18; the schema test reads back the SQLite one.
        /// </summary>
        public override string Select_SqlSqlite() => "select Name from Person where Age < 18";

        public override string Select_SqlMysql() => "select Name from Person where Age < 18";
    }

    public class TestContext : DataContext
    {
        /// <summary>
        /// Field initializers give each context instance its own table and view objects.
        /// </summary>
        public CTable<Person> Person = new CTable<Person>();
        public CView<Adult> Adult = new CView<Adult>();

        public TestContext(DbType provider, string connectionString) : base(provider, connectionString)
        {
        }
    }
}
