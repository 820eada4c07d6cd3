using BaseLibrary.ClassLibrary;
using BaseLibrary.CDataContext.Base;
using BaseLibrary.CDataContext.CAttribute;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BaseLibrary.CDataContext
{
    public class CViewEnitity : Entity
    {
        public virtual string Select_Sql()
        {
            return "";
        }

        /// <summary>
        /// MsSql专用SQL查询语句（默认与通用Select_Sql()相同）
        /// </summary>
        public virtual string Select_SqlMssql()
        {
            return Select_Sql();
        }

        /// <summary>
        /// MySQL专用SQL查询语句（默认与通用Select_Sql()相同）
        /// </summary>
        public virtual string Select_SqlMysql()
        {
            return Select_Sql();
        }

        /// <summary>
        /// Oracle专用SQL查询语句（默认与通用Select_Sql()相同）
        /// </summary>
        public virtual string Select_SqlOracle()
        {
            return Select_Sql();
        }

        /// <summary>
        /// SQLite专用SQL查询语句（默认与通用Select_Sql()相同）
        /// </summary>
        public virtual string Select_SqlSqlite()
        {
            return Select_Sql();
        }

        /// <summary>
        /// Builds the schema once per concrete type and caches it in DC.dic_Schema under its full
        /// type name. Returns null when DC is null, and nothing is cached in that case.
        /// </summary>
        public override DataTableViewBaseAttribute GetSchema()
        {
            DataTableViewBaseAttribute xxx = null;
            var cType = GetType();
            var fn = cType.FullName;
            if (DC != null)
            {
                // The lookup, build and Add all run under one lock, so two threads cannot both
                // miss the cache and then call Add with the same key.
                lock (DC.dic_Schema)
                {
                    if (!DC.dic_Schema.TryGetValue(fn, out xxx))
                    {
                        // The local override is read before the attributes are applied, but it is
                        // only used after them, so its table name and schema win over any
                        // DataViewAttribute.
                        var lt = Local_Att_Get(cType.Name);
                        DataViewAttribute tmp = new DataViewAttribute
                        {
                            Att_Name = cType.Name,
                            Att_IsInDataBase = true,
                            Select_sql = Select_Sql(),
                            Select_sqlSqlite = Select_SqlSqlite(),
                            Select_sqlOracle = Select_SqlOracle(),
                            Select_sqlServer = Select_SqlMssql(),
                            Select_sqlMySql = Select_SqlMysql()
                        };
                        // If several DataViewAttribute instances are present, each one overwrites
                        // the earlier values, so the last one enumerated decides the name, index
                        // and flags.
                        var datTableAtt = cType.GetCustomAttributes(true).Where((object c) => c is DataViewAttribute).Select((object c) => c as DataViewAttribute);
                        foreach (DataViewAttribute att in datTableAtt)
                        {
                            if (!string.IsNullOrWhiteSpace(att.Att_Name))
                            {
                                tmp.Att_Name = att.Att_Name;
                            }
                            tmp.ViewIndex = att.ViewIndex;
                            tmp.Att_IsInDataBase = att.Att_IsInDataBase;
                            
                            // 初始化多数据库SQL
                            if (string.IsNullOrWhiteSpace(att.Select_sqlSqlite))
                            {
                                att.Select_sqlSqlite = Select_SqlSqlite();
                            }
                            if (string.IsNullOrWhiteSpace(att.Select_sqlOracle))
                            {
                                att.Select_sqlOracle = Select_SqlOracle();
                            }
                            if (string.IsNullOrWhiteSpace(att.Select_sqlServer))
                            {
                                att.Select_sqlServer = Select_SqlMssql();
                            }
                            if (string.IsNullOrWhiteSpace(att.Select_sqlMySql))
                            {
                                att.Select_sqlMySql = Select_SqlMysql();
                            }
                            
                            // 应用到tmp
                            if (!string.IsNullOrWhiteSpace(att.Select_sqlSqlite))
                            {
                                tmp.Select_sqlSqlite = att.Select_sqlSqlite;
                            }
                            if (!string.IsNullOrWhiteSpace(att.Select_sqlOracle))
                            {
                                tmp.Select_sqlOracle = att.Select_sqlOracle;
                            }
                            if (!string.IsNullOrWhiteSpace(att.Select_sqlServer))
                            {
                                tmp.Select_sqlServer = att.Select_sqlServer;
                            }
                            if (!string.IsNullOrWhiteSpace(att.Select_sqlMySql))
                            {
                                tmp.Select_sqlMySql = att.Select_sqlMySql;
                            }
                        }
                        // When there is no local override, one is created from the resolved name
                        // and schema, so the column mapping stored at the end always has a record
                        // to go into.
                        if (lt == null)
                        {
                            lt = new LocalTable
                            {
                                TableNameInDB = tmp.Att_Name,
                                TableSchema = tmp.Schema
                            };
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(lt.TableNameInDB))
                            {
                                tmp.Att_Name = lt.TableNameInDB;
                            }
                            if (!string.IsNullOrWhiteSpace(lt.TableSchema))
                            {
                                tmp.Schema = lt.TableSchema;
                            }
                        }
                        List<Type> Ts = new List<Type>();
                        Ts.Add(cType);
                        // Walks up the base types until CViewEnitity, which is left out. The null
                        // check ends the loop for a type whose chain never reaches CViewEnitity.
                        while ((cType = cType.BaseType) != typeof(CViewEnitity))
                        {
                            if (cType == null)
                            {
                                break;
                            }
                            Ts.Add(cType);
                        }
                        // Reversed so the columns of the most basic type are added first and the
                        // concrete type's columns come last.
                        Ts.Reverse();
                        foreach (var xt in Ts)
                        {
                            // Each type adds the properties it declares itself. Properties whose type
                            // name contains "EntitySet" are not columns. The "select_sql" exclusion
                            // is case-sensitive.
                            foreach (var prop in xt.GetProperties().Where((System.Reflection.PropertyInfo c) => c.DeclaringType == xt && c.PropertyType.Name.IndexOf("EntitySet") < 0).Where((c) => c.Name != "select_sql"))
                            {
                                DataColumnAttirbute col = new DataColumnAttirbute
                                {
                                    Att_DataSourceColumnName = prop.Name,
                                    Att_DataType = DataTypeCover.ToDBType(prop.PropertyType),
                                    Att_Column = prop.Name,
                                    Att_IsInDataBase = true
                                };
                                var attr4 = prop.GetCustomAttributes(true).Where((object c) => c is DataViewColumnAttirbute).Select((object c) => c as DataViewColumnAttirbute);
                                foreach (DataViewColumnAttirbute a4 in attr4)
                                {
                                    // With no DataViewColumnAttirbute, the column keeps its
                                    // defaults: the property name as both names, the type mapped
                                    // from the CLR type, and in-database set to true.
                                    col.Att_Column = prop.Name;
                                    if (!string.IsNullOrWhiteSpace(a4.Att_DataSourceColumnName))
                                    {
                                        col.Att_DataSourceColumnName = a4.Att_DataSourceColumnName;
                                    }
                                    // DbType.String is treated as "not set", so the type mapped
                                    // from the property is used instead. For example, an int
                                    // property marked only with a column name keeps the int
                                    // mapping rather than becoming String.
                                    if (a4.Att_DataType == DbType.String)
                                    {
                                        a4.Att_DataType = col.Att_DataType;
                                    }
                                    col.Att_DataType = a4.Att_DataType;
                                    col.Att_IsInDataBase = a4.Att_IsInDataBase;
                                    col.Att_ValueFormat = a4.Att_ValueFormat;
                                    col.IsPrimaryKey = a4.IsPrimaryKey;
                                }
                                tmp.ListColumns.Add(col);
                            }
                        }
                        xxx = tmp;
                        // The entry is added only after every column has been built, so other
                        // callers never see a partly filled schema.
                        DC.dic_Schema.Add(fn, xxx);
                        // The column mapping is written back under the short type name, while the
                        // cache key above is the full name.
                        lt.localColumns = tmp.ListColumns.Select((ColumnAttribute c) => new LocalColumn
                        {
                            ColumnName = c.Att_Column,
                            ColumnNameInDB = c.Att_DataSourceColumnName
                        }).ToArray();
                        Local_Att_Set(GetType().Name, lt);
                    }
                }
            }

            return xxx;
        }
    }
}
