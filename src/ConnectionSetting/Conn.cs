/*
 * Keeps database connection settings as separate properties and converts between them and a
 * connection string for the provider in Provider. Reading Connection dispatches to a private
 * builder for MySQL, Oracle, SQL Server, SQLite or PostgreSQL; several builders fill blank fields
 * with defaults and write those defaults back. Setting Connection clears every field and then
 * dispatches to the matching parser, so Provider has to be set first. Each parser splits the
 * string on ';' and picks segments by key. GetDataContext hands Provider and the built string to a
 * new DataContext.
 */
using BaseLibrary.ClassLibrary;
using BaseLibrary.CDataContext;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BaseLibrary.CDataContext.ConnectionSetting
{
    public class Conn
    {
        /// <summary>
        /// Text form of Provider, mapped through the GetName and GetValue extensions; setting it
        /// replaces Provider.
        /// </summary>
        public virtual string Provider_Str
        {
            get
            {
                return Provider.GetName();
            }
            set
            {
                Provider = value.GetValue<DbType>();
            }
        }
        public virtual DbType Provider { get; set; }
        private string connection_MySql
        {
            // Stores defaults for a blank host, database and user back into those properties.
            // Password= is always emitted and is empty when LoginPass is null, and CharSet=utf8 is
            // always appended.
            get
            {
                List<string> _sl = new List<string>();
                if (string.IsNullOrWhiteSpace(DataSource))
                {
                    DataSource = "localhost";
                }
                _sl.Add(string.Format("Data Source={0}", DataSource));
                if (string.IsNullOrWhiteSpace(DataName))
                {
                    DataName = "information_schema";
                }
                _sl.Add(string.Format("Database={0}", DataName));
                if (string.IsNullOrWhiteSpace(LoginName))
                {
                    LoginName = "root";
                }
                _sl.Add(string.Format("User ID={0}", LoginName));
                _sl.Add(string.Format("Password={0}", LoginPass));
                _sl.Add("CharSet=utf8");
                return string.Join(";", _sl.ToArray());
            }
            set
            {
                // Takes each ';' segment whose lowercase form starts with a known key, so a key
                // preceded by spaces is not found and a missing key leaves its property null. The
                // value is Split('=')[1], the text after the key's '=' up to any further '='.
                string[] _sl = value.Split(';').ToArray();
                DataSource = _sl.FirstOrDefault(c => c.ToLower().IndexOf("data source=") == 0);
                if (!string.IsNullOrWhiteSpace(DataSource))
                {
                    DataSource = DataSource.Split('=')[1];
                }
                LoginName = _sl.FirstOrDefault(c => c.ToLower().IndexOf("user id=") == 0);
                if (!string.IsNullOrWhiteSpace(LoginName))
                {
                    LoginName = LoginName.Split('=')[1];
                }
                LoginPass = _sl.FirstOrDefault(c => c.ToLower().IndexOf("password=") == 0);
                if (!string.IsNullOrWhiteSpace(LoginPass))
                {
                    LoginPass = LoginPass.Split('=')[1];
                }
                DataName = _sl.FirstOrDefault(c => c.ToLower().IndexOf("database=") == 0);
                if (!string.IsNullOrWhiteSpace(DataName))
                {
                    DataName = DataName.Split('=')[1];
                }
            }
        }
        private string connection_PostgreSql
        {
            get
            {
                // Fills host, database and user defaults the same way as the MySQL builder.
                // PORT=5432 is always added, so no other port can be expressed here.
                List<string> _sl = new List<string>();
                if (string.IsNullOrWhiteSpace(DataSource))
                {
                    DataSource = "127.0.0.1";
                }
                _sl.Add(string.Format("HOST={0}", DataSource));
                if (string.IsNullOrWhiteSpace(DataName))
                {
                    DataName = "postgres";
                }
                _sl.Add(string.Format("DATABASE={0}", DataName));
                if (string.IsNullOrWhiteSpace(LoginName))
                {
                    LoginName = "postgres";
                }
                _sl.Add(string.Format("User ID={0}", LoginName));
                _sl.Add(string.Format("PASSWORD={0}", LoginPass));
                _sl.Add( "PORT=5432");
                return string.Join(";", _sl.ToArray());
            }
            set
            {
                // Parses like the MySQL setter but compares keys in upper case; PORT is not read
                // back.
                string[] _sl = value.Split(';').ToArray();
                DataSource = _sl.FirstOrDefault(c => c.ToUpper().IndexOf("HOST=") == 0);
                if (!string.IsNullOrWhiteSpace(DataSource))
                {
                    DataSource = DataSource.Split('=')[1];
                }
                LoginName = _sl.FirstOrDefault(c => c.ToUpper().IndexOf("USER ID=") == 0);
                if (!string.IsNullOrWhiteSpace(LoginName))
                {
                    LoginName = LoginName.Split('=')[1];
                }
                LoginPass = _sl.FirstOrDefault(c => c.ToUpper().IndexOf("PASSWORD=") == 0);
                if (!string.IsNullOrWhiteSpace(LoginPass))
                {
                    LoginPass = LoginPass.Split('=')[1];
                }
                DataName = _sl.FirstOrDefault(c => c.ToUpper().IndexOf("DATABASE=") == 0);
                if (!string.IsNullOrWhiteSpace(DataName))
                {
                    DataName = DataName.Split('=')[1];
                }
            }
        }

        private string connection_MSSql
        {
            get
            {
                // A blank host becomes "." and a blank database becomes master, and both are
                // stored back. With WindownsLogin the user and password are left out; otherwise
                // the password is added only when it is non-blank. TrustServerCertificate=True is
                // always added.
                List<string> _sl = new List<string>();
                if (string.IsNullOrWhiteSpace(DataSource))
                {
                    DataSource = ".";
                }
                _sl.Add(string.Format("Data Source={0}", DataSource));
                if (WindownsLogin)
                {
                    _sl.Add("Integrated Security=True");
                }
                else
                {
                    _sl.Add("Persist Security Info=True;");
                    _sl.Add(string.Format("User ID={0}", LoginName));
                    if (!string.IsNullOrWhiteSpace(LoginPass))
                    {
                        _sl.Add(string.Format("Password={0}", LoginPass));
                    }
                }
                if (string.IsNullOrWhiteSpace(DataName))
                {
                    DataName = "master";
                }
                _sl.Add(string.Format("Initial Catalog={0}", DataName));
                _sl.Add("TrustServerCertificate=True");
                return string.Join(";", _sl.ToArray());
            }
            set
            {
                string[] _sl = value.Split(';').ToArray();
                DataSource = _sl.FirstOrDefault(c => c.ToLower().IndexOf("data source=") == 0);
                if (!string.IsNullOrWhiteSpace(DataSource))
                {
                    DataSource = DataSource.Split('=')[1];
                }
                // A string with neither Initial Catalog nor User ID is taken as Windows login, and
                // parsing stops before user, password and database are read.
                if (_sl.Count(c => c.ToLower().IndexOf("initial catalog=") >= 0 || c.ToLower().IndexOf("user id=") == 0) == 0)
                {
                    WindownsLogin = true;
                    LoginName = LoginPass = "";
                    return;
                }
                LoginName = _sl.FirstOrDefault(c => c.ToLower().IndexOf("user id=") == 0);
                if (!string.IsNullOrWhiteSpace(LoginName))
                {
                    LoginName = LoginName.Split('=')[1];
                }
                LoginPass = _sl.FirstOrDefault(c => c.ToLower().IndexOf("password=") == 0);
                if (!string.IsNullOrWhiteSpace(LoginPass))
                {
                    LoginPass = LoginPass.Split('=')[1];
                }
                DataName = _sl.FirstOrDefault(c => c.ToLower().IndexOf("initial catalog=") == 0);
                // Past the early return, a string that has Initial Catalog but no User ID also
                // ends up as Windows login.
                WindownsLogin = string.IsNullOrWhiteSpace(LoginName);
                if (!string.IsNullOrWhiteSpace(DataName))
                {
                    DataName = DataName.Split('=')[1];
                }
            }
        }
        private string connection_Oracle
        {
            get
            {
                // With no SID, Data Source is DataSource/DataName. With a SID, a full TCP
                // descriptor on port 1521 is built from DataSource and SID, and DataName is not
                // used.
                List<string> _sl = new List<string>();
                if (string.IsNullOrWhiteSpace(SID))
                {
                    _sl.Add(string.Format("Data Source={0}/{1}", DataSource, DataName));
                }
                else
                {
                    _sl.Add(string.Format("Data Source=(DESCRIPTION =(ADDRESS_LIST =(ADDRESS = (PROTOCOL = TCP)(HOST = {0})(PORT = 1521)))(CONNECT_DATA =(SID = {1})(SERVER = DEDICATED)))", DataSource, SID));
                }
                _sl.Add(string.Format("User ID={0}", LoginName));
                _sl.Add(string.Format("Password={0}", LoginPass));
                return string.Join(";", _sl.ToArray());
            }
            set
            {
                // This is the only parser that checks for null; it clears the Oracle fields and
                // stops.
                if (value == null)
                {
                    DataName = null;
                    DataSource = null;
                    LoginName = null;
                    LoginPass = null;
                    SID = null;
                    return;
                }
                string[] _sl = value.Split(';').ToArray();
                DataSource = _sl.FirstOrDefault(c => c.ToLower().IndexOf("data source=") == 0);
                if (!string.IsNullOrWhiteSpace(DataSource))
                {
                    string _ss = DataSource.ToLower();
                    // These loops repeat because each Replace pass removes only one space per
                    // match: "a  =b" becomes "a =b" on the first pass and "a=b" on the second. The
                    // normalised, lowercased copy lets the fixed keys below be found.
                    while (_ss.Contains(" ="))
                    {
                        _ss = _ss.Replace(" =", "=");
                    }
                    while (_ss.Contains("= "))
                    {
                        _ss = _ss.Replace("= ", "=");
                    }
                    while (_ss.Contains("( "))
                    {
                        _ss = _ss.Replace("( ", "(");
                    }
                    while (_ss.Contains(" )"))
                    {
                        _ss = _ss.Replace(" )", ")");
                    }
                    if (_ss.Contains("host="))
                    {
                        // Skips "host=" (five characters) and takes the text up to the next ")";
                        // HOST and SID values come back lowercased. A descriptor that names a
                        // service instead of a SID gives the service as DataName.
                        int _pNum = _ss.IndexOf("host=") + 5;
                        int _pNum1 = _ss.IndexOf(")", _pNum);
                        string _sDaaSource = _ss.Substring(_pNum, _pNum1 - _pNum);
                        bool _isSid = _ss.Contains("sid=");
                        _pNum = _isSid ? _ss.IndexOf("sid=") + 4 : _ss.IndexOf("service_name=") + 13;
                        _pNum1 = _ss.IndexOf(")", _pNum);
                        string _sSid = _ss.Substring(_pNum, _pNum1 - _pNum);
                        DataSource = _sDaaSource;
                        if (_isSid) SID = _sSid; else DataName = _sSid;
                    }
                    else
                    {
                        // Easy-connect form: "Data Source=h/svc" gives DataSource h and DataName
                        // svc, keeping the original case.
                        DataSource = DataSource.Split('=')[1];
                        string[] _ssl = DataSource.Split('/');
                        // Without a "/" (a TNS alias) only DataSource is kept from it.
                        if (_ssl.Length >= 2)
                        {
                            DataSource = _ssl[0];
                            DataName = _ssl[1];
                        }
                    }

                }

                // User and password are read the same way for both forms of data source.
                LoginName = _sl.FirstOrDefault(c => c.ToLower().IndexOf("user id=") == 0);
                if (!string.IsNullOrWhiteSpace(LoginName))
                {
                    LoginName = LoginName.Split('=')[1];
                }
                LoginPass = _sl.FirstOrDefault(c => c.ToLower().IndexOf("password=") == 0);
                if (!string.IsNullOrWhiteSpace(LoginPass))
                {
                    LoginPass = LoginPass.Split('=')[1];
                }
            }
        }
        private string connection_SqlLite
        {
            get
            {
                // DataFile goes in as Data Source, and the password pair is added only when
                // LoginPass is non-blank.
                List<string> _sl = new List<string>();
                _sl.Add(string.Format("Data Source={0}", DataFile));
                if (!string.IsNullOrWhiteSpace(LoginPass))
                {
                    _sl.Add(string.Format("password={0}", LoginPass));
                }
                return string.Join(";", _sl.ToArray());
            }
            set
            {
                string[] _sl = value.Split(';').ToArray();
                DataFile = _sl.FirstOrDefault(c => c.ToLower().IndexOf("data source=") == 0);
                if (!string.IsNullOrWhiteSpace(DataFile))
                {
                    DataFile = DataFile.Split('=')[1];
                }
                LoginPass = _sl.FirstOrDefault(c => c.ToLower().IndexOf("password=") == 0);
                if (!string.IsNullOrWhiteSpace(LoginPass))
                {
                    LoginPass = LoginPass.Split('=')[1];
                }
            }
        }
        public virtual string Connection
        {
            get
            {
                // Any provider outside these five yields an empty string.
                switch (Provider)
                {
                    case DbType.MySql:
                        return connection_MySql;
                    case DbType.Oracle:
                        return connection_Oracle;
                    case DbType.SqlServer:
                        return connection_MSSql;
                    case DbType.Sqlite:
                        return connection_SqlLite;
                    case DbType.PostgreSQL:
                        return connection_PostgreSql;
                    default:
                        return "";
                }
            }
            set
            {
                // All fields are cleared first so nothing from an earlier string survives.
                // Provider must already be set because it picks the parser, and an unsupported
                // provider leaves every field cleared.
                DataFile = null;
                DataSource = null;
                SID = null;
                DataName = null;
                LoginName = null;
                LoginPass = null;
                WindownsLogin = false;
                switch (Provider)
                {
                    case DbType.MySql:
                        connection_MySql = value;
                        return;
                    case DbType.Oracle:
                        connection_Oracle = value;
                        return;
                    case DbType.SqlServer:
                        connection_MSSql = value;
                        return;
                    case DbType.Sqlite:
                        connection_SqlLite = value;
                        return;
                    case DbType.PostgreSQL:
                        connection_PostgreSql = value;
                        return;
                }
            }

        }

        /// <summary>
        /// Read and set only by the SQL Server builder and parser.
        /// </summary>
        public virtual bool WindownsLogin
        {
            get;
            set;
        }
        /// <summary>
        /// SQLLite数据库文件
        /// </summary>
        public virtual string DataFile
        {
            get;
            set;
        }
        /// <summary>
        /// 数据库服务器地址
        /// </summary>
        public virtual string DataSource
        {
            get;
            set;
        }
        /// <summary>
        /// Database name; the Oracle parser also stores a service name here.
        /// </summary>
        public virtual string DataName
        {
            get;
            set;
        }
        /// <summary>
        /// Oracle特有的内容
        /// </summary>
        public virtual string SID
        {
            get;
            set;
        }
        public virtual string LoginName
        {
            get;
            set;
        }
        public virtual string LoginPass
        {
            get;
            set;
        }
        /// <summary>
        /// 通过连接信息创建数据库连接
        /// </summary>
        /// <returns></returns>
        public DataContext GetDataContext()
        {
            // Creates a new DataContext on each call; reading Connection first may store default
            // values into blank fields.
            return new DataContext(Provider, Connection);
        }


    }
}
