/*
 * Checks that Conn builds each engine's connection string from its separate fields and reads those
 * fields back out of a string, and that ConfigConnSection supplies a provider name and connection
 * string from a configuration file. The first test builds strings for MySQL, PostgreSQL, SQL
 * Server and Oracle, feeds each back through the Connection setter and compares the parsed fields.
 * It then covers Windows login, three other Oracle forms, MySQL defaults, and a SQLite file that
 * opens a working DataContext. The second test writes its own config file, so the test host's
 * configuration plays no part.
 */
using System.Configuration;
using System.IO;
using BaseLibrary.CDataContext.ConnectionSetting;
using SqlSugar;
using Xunit;

namespace BaseLibrary.CDataContext.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void ConnBuildsAndParsesEachEnginesString()
        {
            // Provider_Str takes the engine as text: the expected string shows that "MySql"
            // selects the MySQL format just as setting Provider does.
            var mysql = new Conn { Provider_Str = "MySql", DataSource = "db1", DataName = "shop", LoginName = "u", LoginPass = "p" };
            Assert.Equal("Data Source=db1;Database=shop;User ID=u;Password=p;CharSet=utf8", mysql.Connection);
            var pg = new Conn { Provider = DbType.PostgreSQL, DataSource = "db1", DataName = "shop", LoginName = "u", LoginPass = "p" };
            Assert.Equal("HOST=db1;DATABASE=shop;User ID=u;PASSWORD=p;PORT=5432", pg.Connection);
            var mssql = new Conn { Provider = DbType.SqlServer, DataSource = "db1", DataName = "shop", LoginName = "u", LoginPass = "p" };
            Assert.Equal("Data Source=db1;Persist Security Info=True;;User ID=u;Password=p;Initial Catalog=shop;TrustServerCertificate=True", mssql.Connection);
            // Oracle carries the database as SID instead of DataName, so DataName is left unset
            // here.
            var oracle = new Conn { Provider = DbType.Oracle, DataSource = "db1", SID = "orcl", LoginName = "u", LoginPass = "p" };
            Assert.Equal("Data Source=(DESCRIPTION =(ADDRESS_LIST =(ADDRESS = (PROTOCOL = TCP)(HOST = db1)(PORT = 1521)))(CONNECT_DATA =(SID = orcl)(SERVER = DEDICATED)));User ID=u;Password=p", oracle.Connection);
            // Custom has no string format, so Connection comes back empty rather than null.
            Assert.Equal("", new Conn { Provider = DbType.Custom }.Connection);

            foreach (Conn built in new[] { mysql, pg, mssql, oracle })
            {
                // Provider is set before Connection so the string is parsed in that engine's
                // format.
                var parsed = new Conn { Provider = built.Provider, Connection = built.Connection };
                Assert.Equal(new[] { "db1", "u", "p" }, new[] { parsed.DataSource, parsed.LoginName, parsed.LoginPass });
                // Each round trip must give back the same host, login, password and database,
                // taken from SID for Oracle and from DataName for the rest.
                Assert.Equal(built.Provider == DbType.Oracle ? "orcl" : "shop", built.Provider == DbType.Oracle ? parsed.SID : parsed.DataName);
            }
            var windows = new Conn { Provider = DbType.SqlServer, Connection = "Data Source=db1;Integrated Security=True" };
            Assert.True(windows.WindownsLogin);
            var login = new Conn { Provider = DbType.SqlServer, Connection = "Data Source=db1;User ID=u;Password=p" };
            Assert.Equal(new object[] { false, "u", "p" }, new object[] { login.WindownsLogin, login.LoginName, login.LoginPass });
            // The host/name form splits at the slash: "localhost" becomes DataSource and "orcl"
            // DataName.
            var local = new Conn { Provider = DbType.Oracle, Connection = "Data Source=localhost/orcl;User ID=u;Password=p" };
            Assert.Equal(new[] { "localhost", "orcl", "u" }, new[] { local.DataSource, local.DataName, local.LoginName });
            var service = new Conn { Provider = DbType.Oracle, Connection = "Data Source=(DESCRIPTION=(ADDRESS=(PROTOCOL=TCP)(HOST=db1)(PORT=1521))(CONNECT_DATA=(SERVICE_NAME=pdb1)));User ID=u;Password=p" };
            // A SERVICE_NAME descriptor fills DataName and leaves SID null, unlike the SID
            // descriptor built above.
            Assert.Equal(new[] { "db1", "pdb1", null }, new[] { service.DataSource, service.DataName, service.SID });
            var alias = new Conn { Provider = DbType.Oracle, Connection = "Data Source=orcl;User ID=u;Password=p" };
            // A bare name with no descriptor and no slash is kept whole as DataSource.
            Assert.Equal(new[] { "orcl", "u", "p" }, new[] { alias.DataSource, alias.LoginName, alias.LoginPass });
            var defaults = new Conn { Provider = DbType.MySql };
            // An unset MySQL Conn falls back to localhost, information_schema and root with an
            // empty password.
            Assert.Equal("Data Source=localhost;Database=information_schema;User ID=root;Password=;CharSet=utf8", defaults.Connection);

            string file = Settings.NewSqliteFile();
            var sqlite = new Conn { Provider_Str = "sqlite", Connection = "Data Source=" + file };
            // DataFile is the path taken from the Data Source part of the string.
            Assert.Equal(file, sqlite.DataFile);
            using (DataContext dc = sqlite.GetDataContext())
            {
                Assert.True(dc.ConnTest);
            }
        }

        [Fact]
        public void ConfigConnSectionIsReadFromAConfigFile()
        {
            // A random name under the temp folder keeps runs from sharing one file.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".config");
            File.WriteAllText(file, @"<?xml version=""1.0""?>
<configuration>
  <configSections>
    <section name=""conn"" type=""BaseLibrary.CDataContext.ConfigConnSection, BaseLibrary.CDataContext"" />
  </configSections>
  <conn Provider=""Sqlite"" ConnectionString=""Data Source=app.db"" />
</configuration>");
            // The mapped configuration reads only this file, not the test host's own config.
            var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = file }, ConfigurationUserLevel.None);
            var section = (ConfigConnSection)config.GetSection("conn");
            var conn = new Conn { Provider_Str = section.Provider, Connection = section.ConnectionString };
            // The file spells the provider "Sqlite" while the first test uses "sqlite", so the
            // name is matched without regard to case.
            Assert.Equal(new object[] { DbType.Sqlite, "app.db" }, new object[] { conn.Provider, conn.DataFile });
        }
    }
}
