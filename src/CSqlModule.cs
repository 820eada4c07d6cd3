/*
 * Describes a stored SQL module, with generic and vendor-specific SQL text, and turns it into a
 * SqlModuleAttribute schema by reflection. GetSchema starts from the type name and the SQL
 * properties, then applies class-level SqlModuleAttribute settings. It fills blank SQL Server,
 * Oracle and MySQL text from the generic SQL, then adds one parameter for each property marked
 * with SqlModuleParamAttribute.
 */
namespace BaseLibrary.CDataContext
{
    using BaseLibrary.ClassLibrary;
    using SqlSugar;
    using System;
    using System.Data;
    using BaseLibrary.CDataContext.CAttribute;
    using System.Linq;

    public class CSqlModule : ISqlModule
    {
        #region 属性
        /// <summary>
        /// 模块名称
        /// </summary>
        public string Module_Name { get; set; }

        /// <summary>
        /// sql代码
        /// </summary>
        public virtual string Module_Sql { set; get; }
        /// <summary>
        /// sqlserver专用的实现
        /// </summary>
        public virtual string SqlInSqlServer { get; set; }
        /// <summary>
        /// oracle专用的实现
        /// </summary>
        public virtual string SqlInOracle { get; set; }

        /// <summary>
        /// MySql专用的实现
        /// </summary>
        public virtual string SqlInMySql { get; set; }

        public SqlSugar.DbType Provider { get; set; }

        #endregion

        /// <summary>
        /// Builds a new schema on each call; nothing is cached.
        /// </summary>
        internal virtual SqlModuleAttribute GetSchema()
        {
            Type t = this.GetType();
            SqlModuleAttribute sqlModuleAttribute = new SqlModuleAttribute
            {
                Att_Name = t.Name,
                Module_sql = this.Module_Sql,
                Module_SqlMySql = this.SqlInMySql,
                Module_SqlInSqlServer = this.SqlInSqlServer,
                Module_SqlInOracle = this.SqlInOracle
            };

            // Later class attributes overwrite IsInDataBase and SqlModuleType, while blank names
            // are ignored.
            foreach (var att in t.GetCustomAttributes(true).Where(c => c is SqlModuleAttribute).Select(c => c as SqlModuleAttribute).ToArray())
            {
                if (!string.IsNullOrWhiteSpace(att.Att_Name))
                {
                    sqlModuleAttribute.Att_Name = att.Att_Name;
                }
                sqlModuleAttribute.Att_IsInDataBase = att.Att_IsInDataBase;
                sqlModuleAttribute.SqlModuleType =att.SqlModuleType;
            }

            #region 专用sql
            // Vendor text left blank falls back to Module_Sql, so with only Module_Sql set, all
            // three vendor entries hold the same text.
            if (string.IsNullOrWhiteSpace(sqlModuleAttribute.Module_SqlInSqlServer))
            {
                sqlModuleAttribute.Module_SqlInSqlServer = sqlModuleAttribute.Module_sql;
            }
            if (string.IsNullOrWhiteSpace( sqlModuleAttribute.Module_SqlInOracle))
            {
                sqlModuleAttribute.Module_SqlInOracle = sqlModuleAttribute.Module_sql;
            }
            if (string.IsNullOrWhiteSpace( sqlModuleAttribute.Module_SqlMySql))
            {
                sqlModuleAttribute.Module_SqlMySql = sqlModuleAttribute.Module_sql;
            }
            #endregion

            #region 参数
            // Only attributes whose exact type is SqlModuleParamAttribute count; derived attribute
            // types are not matched.
            foreach (var p in t.GetProperties().Where(c => c.GetCustomAttributes(true).Count(d => d.GetType() == typeof(SqlModuleParamAttribute)) > 0))
            {
                // Parameter defaults are the property name, the type inferred from the property
                // type, and InputOutput direction.
                SqlModuleParamAttribute paramAttribute = new SqlModuleParamAttribute() { Att_Name = p.Name, Att_DataType = p.PropertyType.ToDBType(), Att_Direction = System.Data.ParameterDirection.InputOutput, Att_IsInDataBase = true };

                foreach (var att in p.GetCustomAttributes(true).Where(c => c.GetType() == typeof(SqlModuleParamAttribute)).Select(c => c as SqlModuleParamAttribute).ToArray())
                {
                    if (!string.IsNullOrWhiteSpace(att.Att_Name))
                    {
                        paramAttribute.Att_Name = att.Att_Name;
                    }

                    // The attribute's type is used only when the inferred type is String. Length
                    // and direction are always taken from the attribute, and a default value only
                    // when it is non-null.
                    if (paramAttribute.Att_DataType == System.Data.DbType.String)
                    {
                        paramAttribute.Att_DataType = att.Att_DataType;
                    }

                    paramAttribute.Att_DataLength = att.Att_DataLength;
                    paramAttribute.Att_Direction = att.Att_Direction;

                    if (att.Att_DefultValue != null)
                    {
                        paramAttribute.Att_DefultValue = att.Att_DefultValue;
                    }
                }

                // As for entity columns, vendor types left at BigInt, the Oracle default or
                // Decimal are derived from Att_DataType.
                if (paramAttribute.Att_DataType_SqlServer == System.Data.SqlDbType.BigInt)
                {
                    paramAttribute.Att_DataType_SqlServer = paramAttribute.Att_DataType.ToSqlDBType();
                }
                if (paramAttribute.Att_DataType_Oracle == default(Oracle.ManagedDataAccess.Client.OracleDbType))
                {
                    paramAttribute.Att_DataType_Oracle = paramAttribute.Att_DataType.ToOracleType();
                }
                if (paramAttribute.Att_DataType_MySql == MySqlConnector.MySqlDbType.Decimal)
                {
                    paramAttribute.Att_DataType_MySql = paramAttribute.Att_DataType.ToMySqlType();
                }

                sqlModuleAttribute.List_Param.Add(paramAttribute);
            }
            #endregion

            return sqlModuleAttribute;

        }
    }
}
