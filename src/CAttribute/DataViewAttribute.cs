/*
 * Extends the table and view base attribute with a view index and SELECT text: a general
 * Select_sql plus separate strings for SQL Server, SQLite, Oracle and MySQL.
 */
using System.Linq;

namespace BaseLibrary.CDataContext.CAttribute
{
    public class DataViewAttribute : DataTableViewBaseAttribute
    {
        public int ViewIndex { get; set; }

        /// <summary>
        /// select * from sys_user
        /// </summary>
        public string Select_sql { get; set; }

        public string Select_sqlServer { get; set; }
        public string Select_sqlSqlite { get; set; }

        public string Select_sqlOracle { get; set; }

        public string Select_sqlMySql { get; set; }
    }
}
