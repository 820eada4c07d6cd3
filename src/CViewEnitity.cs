/*
 * Builds and caches the column schema for entity classes that read from a SELECT query, such as a
 * database view, rather than a plain table. Subclasses supply SELECT text through Select_Sql and
 * the per-database methods. GetSchema merges that text with any DataViewAttribute on the class, a
 * stored local override, and the public properties of the class hierarchy into one
 * DataViewAttribute. The result is stored in DC.dic_Schema under the type's full name while that
 * dictionary is locked, so the reflection runs once per type per DC. The final property-to-column
 * mapping is also written back through Local_Att_Set.
 */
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
        /// <summary>
        /// Returns an empty string unless overridden. The four per-database methods below fall back
        /// to it, so overriding only this method gives every dialect the same text.
        /// </summary>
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
        /// Returns null when DC is null, and nothing is built or cached then. On a cache hit the
        /// stored schema is returned without calling any of the Select_Sql methods.
        /// </summary>
        public override DataTableViewBaseAttribute GetSchema()
        {
            DataTableViewBaseAttribute schema = null;
            var type = GetType();
            var dicKey = type.FullName;
            if (DC != null)
            {
                // The lookup and the later Add happen under one lock, so two threads asking for
                // the same type cannot both build it and add the same key twice.
                lock (DC.dic_Schema)
                {
                    if (!DC.dic_Schema.TryGetValue(dicKey, out schema))
                    {
                        // The local override is looked up by the short type name, while the cache
                        // key is the full name. Two classes with the same name in different
                        // namespaces therefore read and write the same local entry.
                        var localTable = Local_Att_Get(type.Name);
                        // Defaults apply when the class has no attribute: the view name is the
                        // class name and each dialect's SQL comes from the overridable methods.
                        // The generic Select_sql is set only here and is never taken from an
                        // attribute.
                        DataViewAttribute dataViewAttribute = new DataViewAttribute
                        {
                            Att_Name = type.Name,
                            Att_IsInDataBase = true,
                            Select_sql = Select_Sql(),
                            Select_sqlSqlite = Select_SqlSqlite(),
                            Select_sqlOracle = Select_SqlOracle(),
                            Select_sqlServer = Select_SqlMssql(),
                            Select_sqlMySql = Select_SqlMysql()
                        };
                        var viewAtts = type.GetCustomAttributes(true).Where(c => c is DataViewAttribute).Select(c => c as DataViewAttribute);
                        // With several DataViewAttributes, each later one overwrites ViewIndex and
                        // Att_IsInDataBase, and its non-blank name and SQL replace earlier values.
                        foreach (DataViewAttribute att in viewAtts)
                        {
                            if (!string.IsNullOrWhiteSpace(att.Att_Name))
                            {
                                dataViewAttribute.Att_Name = att.Att_Name;
                            }
                            dataViewAttribute.ViewIndex = att.ViewIndex;
                            dataViewAttribute.Att_IsInDataBase = att.Att_IsInDataBase;
                            
                            // 初始化多数据库SQL
                            if (string.IsNullOrWhiteSpace(att.Select_sqlSqlite))
                            {
                                // A blank dialect SQL on the attribute is filled from the matching
                                // method and written into that attribute object. The copy step
                                // below then applies it, so an empty dialect keeps the
                                // class-supplied text.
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
                                dataViewAttribute.Select_sqlSqlite = att.Select_sqlSqlite;
                            }
                            if (!string.IsNullOrWhiteSpace(att.Select_sqlOracle))
                            {
                                dataViewAttribute.Select_sqlOracle = att.Select_sqlOracle;
                            }
                            if (!string.IsNullOrWhiteSpace(att.Select_sqlServer))
                            {
                                dataViewAttribute.Select_sqlServer = att.Select_sqlServer;
                            }
                            if (!string.IsNullOrWhiteSpace(att.Select_sqlMySql))
                            {
                                dataViewAttribute.Select_sqlMySql = att.Select_sqlMySql;
                            }
                        }
                        // With no stored local entry, a new one records the resolved view name and
                        // schema. Otherwise the stored non-blank name and schema take precedence
                        // over both the class name and the attribute.
                        if (localTable == null)
                        {
                            localTable = new LocalTable
                            {
                                TableNameInDB = dataViewAttribute.Att_Name,
                                TableSchema = dataViewAttribute.Schema
                            };
                        }
                        else
                        {
                            if (!string.IsNullOrWhiteSpace(localTable.TableNameInDB))
                            {
                                dataViewAttribute.Att_Name = localTable.TableNameInDB;
                            }
                            if (!string.IsNullOrWhiteSpace(localTable.TableSchema))
                            {
                                dataViewAttribute.Schema = localTable.TableSchema;
                            }
                        }
                        List<Type> types = new List<Type>();
                        types.Add(type);
                        // Walks up the base types until CViewEnitity, which is left out. The null
                        // check ends the loop for a type whose chain never reaches CViewEnitity.
                        while ((type = type.BaseType) != typeof(CViewEnitity))
                        {
                            if (type == null)
                            {
                                break;
                            }
                            types.Add(type);
                        }
                        // Reversing puts the most-base type first, so base-class columns come
                        // before derived-class columns in ListColumns. Example: for C deriving
                        // from B deriving from CViewEnitity, the list [C, B] becomes [B, C].
                        types.Reverse();
                        foreach (var propertiesType in types)
                        {
                            // Each type adds the properties it declares itself. Properties whose type
                            // name contains "EntitySet" are not columns. The "select_sql" exclusion
                            // is case-sensitive.
                            foreach (var prop in propertiesType.GetProperties().Where(c => c.DeclaringType == propertiesType && c.PropertyType.Name.IndexOf("EntitySet") < 0).Where(c => c.Name != "select_sql"))
                            {
                                DataColumnAttirbute col = new DataColumnAttirbute
                                {
                                    Att_DataSourceColumnName = prop.Name,
                                    Att_DataType = DataTypeCover.ToDBType(prop.PropertyType),
                                    Att_Column = prop.Name,
                                    Att_IsInDataBase = true
                                };
                                var columnAtts = prop.GetCustomAttributes(true).Where(c => c is DataViewColumnAttirbute).Select(c => c as DataViewColumnAttirbute);
                                // A non-blank data source name replaces the property name as the
                                // database column. An attribute type of DbType.String is replaced
                                // by the type inferred from the property, so an int property keeps
                                // Int32; any other DbType in the attribute overrides the inferred
                                // type. When several attributes are present, the last one decides
                                // IsInDataBase, ValueFormat and IsPrimaryKey.
                                foreach (DataViewColumnAttirbute att in columnAtts)
                                {
                                    col.Att_Column = prop.Name;
                                    if (!string.IsNullOrWhiteSpace(att.Att_DataSourceColumnName))
                                    {
                                        col.Att_DataSourceColumnName = att.Att_DataSourceColumnName;
                                    }
                                    if (att.Att_DataType == DbType.String)
                                    {
                                        att.Att_DataType = col.Att_DataType;
                                    }
                                    col.Att_DataType = att.Att_DataType;
                                    col.Att_IsInDataBase = att.Att_IsInDataBase;
                                    col.Att_ValueFormat = att.Att_ValueFormat;
                                    col.IsPrimaryKey = att.IsPrimaryKey;
                                }
                                // Every qualifying property is added, including those whose
                                // attribute sets Att_IsInDataBase to false. That flag travels on
                                // the column instead of filtering it out here.
                                dataViewAttribute.ListColumns.Add(col);
                            }
                        }
                        schema = dataViewAttribute;
                        // The schema is added to the cache before the local entry is updated, all
                        // within the same lock.
                        DC.dic_Schema.Add(dicKey, schema);
                        // The local entry's columns are replaced with the final pairs of property
                        // name and database column name. The entry is then saved under the class
                        // name, so a later Local_Att_Get for this class sees this mapping.
                        localTable.localColumns = dataViewAttribute.ListColumns.Select(c => new LocalColumn
                        {
                            ColumnName = c.Att_Column,
                            ColumnNameInDB = c.Att_DataSourceColumnName
                        }).ToArray();
                        Local_Att_Set(GetType().Name, localTable);
                    }
                }
            }

            return schema;
        }
    }
}
