using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using BaseLibrary.CDataContext.CAttribute;
using Microsoft.Data.SqlClient;
using Npgsql;

namespace BaseLibrary.CDataContext.CSource;

/// <summary>
/// PostgreSql 数据源实现
/// </summary>
public class SourceByPostgreSql : ISource
{
    public DataContext DC { get; set; }

    #region 触发器相关
    
    public CSYS_TRIGGER[] GetTrigger()
    {
        // An empty array is returned rather than null, so callers can enumerate it directly.
        return new CSYS_TRIGGER[0];
    }

    #endregion


    #region 创建表相关操作

    /// <summary>
    /// 获取Postgre的字段建表SQL语句
    /// </summary>
    /// <param name="column"></param>
    /// <returns></returns>
    public string GetColumnSql(DataColumnAttirbute column,bool isAdd = true,  bool IncludeNullTag = true)
    {
        // The column name is wrapped in double quotes, so PostgreSQL keeps its exact case.
        string sql = $"\"{column.Att_DataSourceColumnName}\" ";
        
        sql += GetColumnTypeSql(column);

        if (column.IsPrimaryKey)
        {
            sql += " PRIMARY KEY ";
        }
        if (column.IsIdentity)
        {
            sql += " AUTOINCREMENT ";
        }

        // NOT NULL is written only when the caller asks for null tags and the column disallows
        // nulls.
        if (IncludeNullTag && !column.Att_AlowNULL)
        {
            sql += " NOT NULL";
        }

        return sql;
    }

    /// <summary>
    /// 获取主键
    /// </summary>
    /// <param name="table"></param>
    /// <returns></returns>
    public string GetPrimaryKeySql(DataTableattirbute table)
    {
        
        // Only the first primary-key column is used. A table with no primary-key column yields an
        // empty string.
        foreach (DataColumnAttirbute item in table.ListColumns.Where(c => (c as DataColumnAttirbute).IsPrimaryKey))
        {
            var sql =
                $"CONSTRAINT {item.Att_PrimaryKeyName} Primary key clustered({item.Att_DataSourceColumnName} asc) WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]";
            return sql;
        }
        
        return "";
    }

    /// <summary>
    /// 检查表
    /// </summary>
    /// <param name="tables"></param>
    public void CheckTable(DataTableattirbute[] tables)
    {
        throw new System.Exception("未实现");
    }

    /// <summary>
    /// 检查视图
    /// </summary>
    /// <param name="views"></param>
    public void CheckView(DataViewAttribute[] views)
    {
        throw new System.Exception("未实现");
    }

    /// <summary>
    /// 检查 SqlModule: Proc, Function, Trigger
    /// </summary>
    /// <param name="modules"></param>
    public void CheckModule(SqlModuleAttribute[] modules)
    {
    }

    #endregion

    #region 查询相关操作

    /// <summary>
    /// 返回某个表(默认dbo)的列信息
    /// </summary>
    /// <param name="tableName"></param>
    /// <returns></returns>
    public CSYS_TableColumn[] GetColumns(string tableName, string schemaName)
    {
        // An empty array is returned for every table rather than null.
        return new CSYS_TableColumn[0];
    }

    /// <summary>
    /// 返回数据表列表
    /// </summary>
    /// <returns></returns>
    public CSYS_Table[] GetTables()
    {
        throw new System.Exception("未实现");
    }

    #endregion

    #region 增删改相关操作

    public void Insert<T>(T _entity, IDbCommand command)
    {
        throw new System.Exception("未实现");
    }

    public void Update<T>(T _entity, IDbCommand command)
    {
        throw new System.Exception("未实现");
    }

    /// <summary>
    /// 获取参数
    /// </summary>
    /// <param name="parameterName">参数名</param>
    /// <param name="value">参数值</param>
    /// <param name="column">字段定义</param>
    /// <returns>Sql参数</returns>
    public IDbDataParameter GetParameter(string parameterName, object value, DataColumnAttirbute column)
    {
        // A null for a non-nullable string column is sent as an empty string rather than as a
        // database null.
        if (value == null && !column.Att_AlowNULL && column.Att_DataType == DbType.String)
        {
            value = "";
        }
        NpgsqlParameter parameter = new NpgsqlParameter(parameterName, column.Att_DataType_PostgreSQL)
        {
            Value = value,
            IsNullable = column.Att_AlowNULL
        };
        if (value == null)
        {
            // In this overload DBNull is set on ConvertedValue while Value stays null. The index
            // overload sets Value instead.
            parameter.ConvertedValue = DBNull.Value;
        }
        else if (parameter.DbType == DbType.Date || parameter.DbType == DbType.DateTime || parameter.DbType == DbType.DateTime2)
        {
            if ((parameter.Value as DateTime?) == DateTime.MinValue) parameter.Value = DateTime.Now;
        }
        return parameter;
    }

    /// <summary>
    /// 获取参数
    /// </summary>
    /// <param name="index">参数序号</param>
    /// <param name="value">参数值</param>
    /// <param name="column">字段定义</param>
    /// <returns>Sql参数</returns>
    public IDbDataParameter GetParameter(int index, object value,  DataColumnAttirbute column)
    {
        // A null for a non-nullable string column becomes an empty string. It then skips the null
        // branch below and is sent as "".
        if (value == null && !column.Att_AlowNULL && column.Att_DataType == DbType.String)
        {
            value = "";
        }
        // The parameter name comes from the index, so index 3 gives @value3. The SQL text must use
        // the same name.
        NpgsqlParameter parameter = new NpgsqlParameter($"@value{index}", column.Att_DataType_PostgreSQL)
        {
            SourceColumn = column.Att_DataSourceColumnName,
            Value = value,
            IsNullable = column.Att_AlowNULL
        };
        if (value == null)
        {
            parameter.Value = DBNull.Value;
        }
        else if (parameter.DbType == DbType.Date || parameter.DbType == DbType.DateTime || parameter.DbType == DbType.DateTime2) 
        {
            // DateTime.MinValue counts as unset and is replaced with the current local time. A
            // value that is not a DateTime gives null from the as-cast and is left unchanged.
            if ((parameter.Value as DateTime?) == DateTime.MinValue) parameter.Value = DateTime.Now;
        }
        if (parameter.Value is DateTime)
        {
            // Date values are sent as text in yyyy-MM-dd HH:mm:ss form, so fractional seconds are
            // dropped. For example, 12:30:45.678 is sent as "12:30:45". This step runs after the
            // MinValue replacement above, so a replaced value is formatted too.
            parameter.Value = $"{parameter.Value:yyyy-MM-dd HH:mm:ss}";
        }
        return parameter;
    }

    public void Delete<T>(T _entity, IDbCommand command)
    {
        throw new Exception("待实现");
    }

    public void Clear<T>(IDbCommand command)
    {
        var tableScheme = DC.GetSchema(typeof(T));
        // Every row of the entity's mapped table is removed. The table name is inserted unquoted,
        // and the passed command is not used.
        this.DC.RunSql($"delete from {tableScheme.Att_Name}");
    }

    #endregion
    
    #region 连接相关操作

    /// <summary>
    /// 创建数据库文件
    /// </summary>
    /// <param name="fileName"></param>
    /// <param name="logFileName"></param>
    public void CreateDataBase(string fileName, string logFileName)
    {
        
    }

    /// <summary>
    /// 创建数据库 (区分大小写)
    /// </summary>
    /// <param name="connectionString"></param>
    /// <param name="dataBase"></param>
    /// <param name="fileName"></param>
    /// <param name="logFileName"></param>
    /// <returns></returns>
    public IDbConnection createDataBase(string connectionString, string dataBase = null, string fileName = null, string logFileName = null)
    {
        throw new Exception("待实现");
    }

    /// <summary>
    /// 删除数据库
    /// </summary>
    public void DropDataBase()
    {
    }

    /// <summary>
    /// 在内存中，将数据库转存到文件中
    /// </summary>
    public void ResizeDataBase()
    {
    }

    #endregion

    #region 各库定制方法

    public string GetColumnTypeSql(DataColumnAttirbute column)
    {
        throw new Exception("待实现");
    }
    public DbType GetDBType(string DBTypeInDB)
    {
        // The type name is matched case-insensitively against SqliteType member names. An
        // unmatched name falls back to the enum's default value, and a null name throws.
        return DataTypeCover.ToDbType(BaseLibrary.ClassLibrary.EnumEx.GetValues<Microsoft.Data.Sqlite.SqliteType>().FirstOrDefault(c => c.ToString().ToLower() == DBTypeInDB.ToLower()));
    }

    #endregion
}
