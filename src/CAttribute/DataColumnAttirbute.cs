/*
 * Describes one database column for schema generation: visibility, auto-increment seed and step,
 * defaults per database, length, read-only, unique, index and null settings, and constraint names.
 * Each provider type property (SQL Server, Oracle, SQLite, MySQL, PostgreSQL) returns an explicit
 * override when one was set. Otherwise it converts the general Att_DataType through DataTypeCover.
 * The ToDataType methods turn that into a type name string. They take the provider type unless it
 * equals that method's fallback value; in that case they map the CLR column type through
 * DataTypeCover.ToDBType instead.
 */
namespace BaseLibrary.CDataContext.CAttribute
{
    using BaseLibrary.CDataContext;
    using Microsoft.Data.Sqlite;
    using MySqlConnector;
    using NpgsqlTypes;
    using Oracle.ManagedDataAccess.Client;
    using SqlSugar;
    using System;
    using System.ComponentModel;
    using System.Data;

    /// <summary>
    /// 数据库列的特性
    /// </summary>
    public class DataColumnAttirbute : ColumnAttribute
    {

        /// <summary>
        /// 是否为可视化列
        /// </summary>
        [DefaultValue(true)]
        public bool Att_Visiable { get; set; } = true;

        /// <summary>
        /// 自动递增种子值
        /// </summary>
        [DefaultValue(1)]
        public int Att_AutoIncrementSeed { get; set; } = 1;


        /// <summary>
        /// 自动递增步长值
        /// </summary>
        [DefaultValue(1)]
        public int Att_AutoIncrementStep
        {
            get
            {
                return _AutoIncrementStep;
            }
            set
            {
                _AutoIncrementStep = value;
            }
        }
        /// <summary>
        /// 默认值
        /// </summary>
        public string Att_DefaultValue
        {
            get
            {
                return _DefaultValue;
            }
            set
            {
                _DefaultValue = value;
            }
        }

        /// <summary>
        /// SQLServer默认值
        /// </summary>
        public string Att_DefaultValue_BySqlServer
        {
            get
            {
                return _DefaultValue_BySqlServer;
            }
            set
            {
                _DefaultValue_BySqlServer = value;
            }
        }

        /// <summary>
        /// Oracle类型默认值
        /// </summary>
        public string Att_DefaultValue_ByOracle
        {
            get
            {
                return _DefaultValue_ByOracle;
            }
            set
            {
                _DefaultValue_ByOracle = value;
            }
        }
        /// <summary>
        /// SQLite类型的默认值
        /// </summary>
        public string Att_DefaultValue_BySQLite { get; set; }
        /// <summary>
        /// MySql类型的默认值
        /// </summary>
        public string Att_DefaultValue_ByMySql { get; set; }

        /// <summary>
        /// 数据长度
        /// </summary>
        public int Att_DataLength { get; set; }

        /// <summary>
        /// 是否只读
        /// </summary>
        public bool Att_ReadOnly { get; set; }

        public int Att_Ordinal { get; set; }

        /// <summary>
        /// 是否唯一
        /// </summary>
        public bool Att_Unique { get; set; }

        public bool Att_ISIndexes { get; set; }


        /// <summary>
        /// 是否允许为空值
        /// </summary>
        [DefaultValue(true)]
        public bool Att_AlowNULL { get; set; } = true;

        /// <summary>
        /// 主键名称
        /// </summary>
        public string Att_PrimaryKeyName { get; set; } = "";

        /// <summary>
        /// 索引名称
        /// </summary>
        public string Att_IndexesName { get; set; } = "";

        /// <summary>
        /// 默认约束名称
        /// </summary>
        public string Att_DFName { get; set; } = "";

        /// <summary>
        /// SQLServer类型(默认自动计算)
        /// </summary>
        public SqlDbType Att_DataType_SqlServer
        {
            get
            {
                // A null backing field means no override, so the type is derived from Att_DataType
                // on every read and follows later changes to Att_DataType. Once an override is
                // set, it wins even if Att_DataType changes.
                if (_att_DataType_SqlServer == null)
                {
                    return DataTypeCover.ToSqlDBType(Att_DataType);
                }
                else
                {
                    return _att_DataType_SqlServer.GetValueOrDefault();
                }
            }
            set
            {
                // Any assigned value, including the enum's zero value, is stored as an override;
                // this non-nullable setter cannot clear it back to the derived type.
                _att_DataType_SqlServer = value;
            }
        }

        /// <summary>
        /// Oracle类型(默认自动计算)
        /// </summary>
        public OracleDbType Att_DataType_Oracle
        {
            get
            {
                // Same rule as the SQL Server type, derived through DataTypeCover.ToOracleType
                // until an override is set.
                if (_att_DataType_Oracle == null)
                {
                    return DataTypeCover.ToOracleType(Att_DataType);
                }
                else
                {
                    return _att_DataType_Oracle.GetValueOrDefault();
                }
            }
            set
            {
                _att_DataType_Oracle = value;
            }
        }
        /// <summary>
        /// SQLite type, derived through DataTypeCover.ToSQLiteType until an override is set.
        /// </summary>
        public SqliteType Att_DataType_SQLite
        {
            get
            {
                if (_att_DataType_SQLite == null)
                {
                    return DataTypeCover.ToSQLiteType(Att_DataType);
                }
                else
                {
                    return _att_DataType_SQLite.GetValueOrDefault();
                }
            }
            set
            {
                _att_DataType_SQLite = value;
            }
        }
        /// <summary>
        /// MySQL type, derived through DataTypeCover.ToMySqlType until an override is set.
        /// </summary>
        public MySqlDbType Att_DataType_MySql
        {
            get
            {
                if (_att_DataType_MySql == null)
                {
                    return DataTypeCover.ToMySqlType(Att_DataType);
                }
                else
                {
                    return _att_DataType_MySql.GetValueOrDefault();
                }
            }
            set
            {
                _att_DataType_MySql = value;
            }
        }
        /// <summary>
        /// Null means not overridden; each one is filled only by its property's setter.
        /// </summary>
        private SqlDbType? _att_DataType_SqlServer;
        private OracleDbType? _att_DataType_Oracle;
        private SqliteType? _att_DataType_SQLite;
        private MySqlDbType? _att_DataType_MySql;

        /// <summary>
        /// PostgreSQL type, derived through DataTypeCover.ToPostgreSQLType until an override is
        /// set; no ToDataType method reads it.
        /// </summary>
        public NpgsqlDbType Att_DataType_PostgreSQL
        {
            get
            {
                if (_att_DataType_PostgreSQL == null)
                {
                    return DataTypeCover.ToPostgreSQLType(Att_DataType);
                }
                else
                {
                    return _att_DataType_PostgreSQL.GetValueOrDefault();
                }
            }
            set
            {
                _att_DataType_PostgreSQL = value;
            }
        }
        private NpgsqlDbType? _att_DataType_PostgreSQL;

        /// <summary>
        /// 扩展属性
        /// </summary>
        public string Extended_Property { get; set; }
        public int Att_DecimalDigit { get; set; }
        #region 数据类型

        /// <summary>
        /// Only SqlServer, Oracle and MySql are handled; every other database type, SQLite
        /// included, returns null.
        /// </summary>
        public string ToDataType(SqlSugar.DbType dbType, Type colType)
        {
            if (dbType == SqlSugar.DbType.SqlServer)
            {
                return ToDataTypeBySqlServer(colType);
            }
            if (dbType == SqlSugar.DbType.Oracle)
            {
                return ToDataTypeByOralce(colType);
            }
            if (dbType == SqlSugar.DbType.MySql)
            {
                return ToDataTypeByMySql(colType);
            }
            return null;
        }

        private string ToDataTypeBySqlServer(Type colType)
        {
            SqlDbType? sqlDbType = null;
            // The variable starts null, so this branch always runs. It only excludes Xml, so an
            // Xml type, whether overridden or derived, sends the lookup to the CLR column type.
            if (sqlDbType == null)
            {
                if (Att_DataType_SqlServer != SqlDbType.Xml)
                    sqlDbType = Att_DataType_SqlServer;
            }
            if (sqlDbType == null)
            {
                sqlDbType = DataTypeCover.ToSqlDBType(DataTypeCover.ToDBType(colType));
            }
            // Length here is SqlSugar's column length, not Att_DataLength. With an override of
            // VarChar, Length 0 gives "VarChar(MAX)", while Length 50 still gives plain "VarChar"
            // with no size.
            if (Length == 0)
            {
                if (sqlDbType == SqlDbType.NVarChar ||
                    sqlDbType == SqlDbType.VarChar ||
                    sqlDbType == SqlDbType.VarBinary)
                {
                    return sqlDbType.ToString() + "(MAX)";
                }
            }

            // The text comes from the enum's ToString, so it is the member name, such as NVarChar.
            return sqlDbType.ToString();
        }
        /// <summary>
        /// 获取Oracle类型
        /// </summary>
        /// <param name="colType"></param>
        /// <returns></returns>
        public string ToDataTypeByOralce(Type colType)
        {
            // Follows the SQL Server method with XmlType as the fallback value, and never adds a
            // size, so an override of Varchar2 returns just "Varchar2".
            OracleDbType? oracleDbType = null;
            if (oracleDbType == null)
            {
                if (Att_DataType_Oracle != OracleDbType.XmlType)
                    oracleDbType = Att_DataType_Oracle;
            }
            if (oracleDbType == null)
            {
                oracleDbType = DataTypeCover.ToOracleType(DataTypeCover.ToDBType(colType));
            }
            if (oracleDbType == null)
                return null;

            return oracleDbType.ToString();
        }

        /// <summary>
        /// 获取MySql类型
        /// </summary>
        /// <param name="colType">列类型</param>
        /// <returns>MySql类型</returns>
        public string ToDataTypeByMySql(Type colType)
        {
            // Geometry is the fallback value here: a type of Geometry is replaced by the mapping
            // of the CLR column type.
            MySqlDbType? mySqlDbType = null;
            if (mySqlDbType == null)
            {
                if (Att_DataType_MySql != MySqlDbType.Geometry)
                    mySqlDbType = Att_DataType_MySql;
            }
            if (mySqlDbType == null)
            {
                mySqlDbType = DataTypeCover.ToMySqlType(DataTypeCover.ToDBType(colType));
            }
            if (mySqlDbType == null)
                return null;

            return mySqlDbType.ToString();
        }

        /// <summary>
        /// Text is the fallback value here, so an explicit Text override is replaced by the
        /// CLR-type mapping; ToDataType never calls this method.
        /// </summary>
        public string ToDataTypeBySqlite(Type colType)
        {
            SqliteType? sqliteDbType = null;
            if (sqliteDbType == null)
            {
                if (Att_DataType_SQLite != SqliteType.Text)
                    sqliteDbType = Att_DataType_SQLite;
            }
            if (sqliteDbType == null)
            {
                sqliteDbType = DataTypeCover.ToSQLiteType(DataTypeCover.ToDBType(colType));
            }
            if (sqliteDbType == null)
                return null;
            return sqliteDbType.ToString();
        }
        #endregion

        /// <summary>
        /// Backs Att_AutoIncrementStep; its initial 1 matches the DefaultValue attribute on that
        /// property.
        /// </summary>
        private int _AutoIncrementStep = 1;
        private string _DefaultValue;
        private string _DefaultValue_BySqlServer;
        private string _DefaultValue_ByOracle;
    }
}
