/*
 * Reads schema information through the SqlSugar connection held by the DataContext in DC, so DC
 * must be set before any call.
 */
using BaseLibrary.CDataContext.CAttribute;
using SqlSugar;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BaseLibrary.CDataContext.CSource
{
    public partial class Source
    {
        public DataContext DC { get; set; }

        public virtual List<DbTableInfo> GetDbTables()
        {
            // Copies only the object type, description and name of each table into new DbTableInfo
            // objects.
            return DC.Conn.DbMaintenance.GetTableInfoList().Select(c => new DbTableInfo { DbObjectType = c.DbObjectType, Description = c.Description, Name = c.Name }).ToList();
        }

        public virtual List<DbColumnInfo> GetColumns(string tableName, string schemaName = null)
        {
            return DC.Conn.DbMaintenance.GetColumnInfosByTableName(tableName);
        }

        public virtual void CreateView<T>() { }
    }
}
