/*
 * Builds and caches the table schema for an entity type, and tracks each entity's change state
 * against a snapshot of its property values. GetSchema reflects over the type and its base classes
 * up to CEntity. It merges DataTableattirbute and DataColumnAttirbute settings with the stored
 * local table mapping, and caches the result per DataContext under the type's full name.
 * SetChanged takes the snapshot into dir_baseValue, and GetChangeColumns compares current column
 * values with it. SetStatu, GetStatu and IsChange derive the status from that comparison, while
 * ResetValue writes the snapshot back.
 */
namespace BaseLibrary.CDataContext
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq.Expressions;
    using BaseLibrary.ClassLibrary;
    using BaseLibrary.CDataContext.CAttribute;
    using BaseLibrary.CDataContext.Base;
    using System.Reflection;
    using System.Linq;

    /// <summary>
    /// 实体对象类
    /// </summary>
    public class CEntity : Entity, IEntity
    {
        /// <summary>
        /// Returns the cached schema when one exists for this type's full name. Otherwise it builds
        /// the schema once under the lock, stores it in the cache and writes the resulting column
        /// mapping back through Local_Att_Set.
        /// </summary>
        public override DataTableViewBaseAttribute GetSchema()
        {
            DataTableViewBaseAttribute schema = null;

            Type type = this.GetType();

            string dicKey = type.FullName;

            // Without a context there is no cache to look in, so one is created and kept on the
            // entity; the schema is then cached in that new context.
            if (this.DC == null)
            {
                this.DC = new DataContext();
            }

            // Locking the shared dictionary keeps two threads from building and adding the same
            // key, which would make the later Add throw.
            lock (this.DC.dic_Schema)
            {
                if (!this.DC.dic_Schema.TryGetValue(dicKey, out schema))
                {
                    // Stored mapping for the type's simple name; it may rename the table and its
                    // columns, and it is null when nothing was stored.
                    LocalTable localTable = this.Local_Att_Get(type.Name);

                    #region 设置dataTable属性
                    // Defaults before any attribute is applied: the table is named after the type
                    // and is included in the database.
                    DataTableattirbute dataTableattirbute = new DataTableattirbute()
                    {
                        Att_Name = type.Name,
                        Att_IsInDataBase = true,
                        Type = type
                    };
                    var table_atts = from c in type.GetCustomAttributes(true) where c is DataTableattirbute select c as DataTableattirbute;
                    // Each matching class attribute is applied in turn, so with several the last
                    // one decides IsInDataBase and Extended_Property, while a blank name never
                    // replaces the current one.
                    foreach (DataTableattirbute att in table_atts)
                    {
                        if (!string.IsNullOrWhiteSpace(att.Att_Name))
                        {
                            dataTableattirbute.Att_Name = att.Att_Name;
                        }
                        dataTableattirbute.Att_IsInDataBase = att.Att_IsInDataBase;
                        dataTableattirbute.Extended_Property = att.Extended_Property;
                    }
                    #endregion


                    #region 设置localTable属性
                    // The stored mapping wins over the attribute: a class marked with table name
                    // "T_Order" and a stored TableNameInDB of "Orders" ends up named "Orders".
                    if (localTable != null)
                    {
                        if (!string.IsNullOrWhiteSpace(localTable.TableNameInDB))
                        {
                            dataTableattirbute.Att_Name = localTable.TableNameInDB;
                        }
                        if (!string.IsNullOrWhiteSpace(localTable.TableSchema))
                        {
                            dataTableattirbute.Schema = localTable.TableSchema;
                        }
                    }
                    else
                    {
                        // With no stored mapping, one is built from the attribute values so that
                        // its column list can be filled and saved at the end.
                        localTable = new LocalTable() { TableNameInDB = dataTableattirbute.Att_Name, TableSchema = dataTableattirbute.Schema };

                    }
                    #endregion

                    #region 按继承关系进行排序 父类属性在前 子类属性在后
                    // Collects the type and its bases up to, but excluding, CEntity, then reverses
                    // the list: for Order : BaseEntity : CEntity it becomes [BaseEntity, Order],
                    // so base-class columns are added first.
                    List<Type> _Types = new List<Type>();
                    _Types.Add(type);
                    // This reassigns type, so after the loop it no longer holds the entity's own
                    // type; the null check ends the walk at the top of the hierarchy.
                    while ((type = type.BaseType) != typeof(CEntity))
                    {
                        if (type == null)
                        {
                            break;
                        }
                        _Types.Add(type);
                    }
                    _Types.Reverse();
                    // Counts every property visited across all levels, repeats included; its
                    // current value is the suffix of generated index and default-constraint names.
                    int indexes_index = 0;

                    foreach (Type properties_type in _Types)
                    {
                        // Properties whose type name contains "EntitySet" are not treated as
                        // columns and are skipped.
                        foreach (var column in (from c in properties_type.GetProperties() where c.PropertyType.Name.IndexOf("EntitySet") < 0 select c))
                        {
                            indexes_index += 1;
                            // GetProperties on a derived type also returns inherited properties,
                            // so a column already added for a base class is reused instead of
                            // being added twice.
                            var tem_column = dataTableattirbute.ListColumns.FirstOrDefault(c => c.Att_Column == column.Name) as DataColumnAttirbute;
                            if (tem_column == null)
                            {
                                tem_column = new DataColumnAttirbute()
                                {
                                    Att_DataSourceColumnName = column.Name,
                                    Att_DataType = DataTypeCover.ToDBType(column.PropertyType),
                                    Att_Column = column.Name,
                                    Att_IsInDataBase = true,

                                };
                                dataTableattirbute.ListColumns.Add(tem_column);
                            }

                            #region 属性加载DataColumnAttirbute设置

                            #region  设置属性特性值

                            DataColumnAttirbute[] attributes = column.GetCustomAttributes(true)
                                .Where(c => c is DataColumnAttirbute).Select(c => c as DataColumnAttirbute).ToArray();
                            // Without column attributes, only the stored column mapping can change
                            // the database column name.
                            if (attributes == null || attributes.Length == 0)
                            {
                                #region 设置对应数据源的属性名称
                                LocalColumn localColumn = localTable.localColumns.FirstOrDefault(c => c.ColumnName == tem_column.Att_Column);
                                if (localColumn != null && !string.IsNullOrWhiteSpace(localColumn.ColumnNameInDB))
                                {
                                    tem_column.Att_DataSourceColumnName = localColumn.ColumnNameInDB;
                                }
                                #endregion
                            }
                            else
                            {
                                foreach (var att in attributes)
                                {
                                    #region 属性特性作用于新实例
                                    try
                                    {

                                        if (tem_column.ColumnIndex != att.ColumnIndex)
                                        {
                                            tem_column.ColumnIndex = att.ColumnIndex;
                                        }

                                        tem_column.Att_Column = column.Name;



                                        tem_column.Att_AlowNULL = att.Att_AlowNULL;
                                        tem_column.IsIdentity = att.IsIdentity;

                                        if (!string.IsNullOrWhiteSpace(att.Att_DataSourceColumnName))
                                        {
                                            tem_column.Att_DataSourceColumnName = att.Att_DataSourceColumnName;
                                        }

                                        #region 设置对应数据源的属性名称
                                        // Looked up after the attribute's name is applied, so a
                                        // stored ColumnNameInDB overrides Att_DataSourceColumnName
                                        // from the attribute.
                                        LocalColumn localColumn = localTable.localColumns.FirstOrDefault(c => c.ColumnName == tem_column.Att_Column);

                                        if (localColumn != null && !string.IsNullOrWhiteSpace(localColumn.ColumnNameInDB))
                                        {
                                            tem_column.Att_DataSourceColumnName = localColumn.ColumnNameInDB;
                                        }
                                        #endregion

                                        #region 处理数据类型
                                        // DbType.String on the attribute is treated as not given:
                                        // the attribute is set to the type inferred from the
                                        // property, so an int property keeps its Int32 mapping.
                                        if (att.Att_DataType == DbType.String)
                                        {
                                            att.Att_DataType = tem_column.Att_DataType;
                                        }
                                        tem_column.Att_DataType = att.Att_DataType;


                                        tem_column.Att_DataType_Oracle = att.Att_DataType_Oracle;
                                        tem_column.Att_DataType_SqlServer = att.Att_DataType_SqlServer;
                                        tem_column.Att_DataType_MySql = att.Att_DataType_MySql;

                                        // A positive Att_DataLength wins; Length is used only when
                                        // Att_DataLength is exactly zero, and with both zero the
                                        // earlier length stays.
                                        if (att.Att_DataLength > 0)
                                        {
                                            tem_column.Att_DataLength = att.Att_DataLength;
                                        }
                                        if (att.Att_DataLength == 0 && att.Length > 0)
                                        {
                                            tem_column.Att_DataLength = att.Length;
                                        }

                                        #endregion

                                        tem_column.Att_IsInDataBase = att.Att_IsInDataBase;
                                        tem_column.Att_Ordinal = att.Att_Ordinal;
                                        tem_column.Att_ReadOnly = att.Att_ReadOnly;
                                        tem_column.Att_Unique = att.Att_Unique;
                                        tem_column.Att_ValueFormat = att.Att_ValueFormat;
                                        tem_column.Att_Visiable = att.Att_Visiable;

                                        #region IsPrimaryKey
                                        tem_column.IsPrimaryKey = att.IsPrimaryKey;
                                        // The primary key name defaults to PK_ plus the table
                                        // name, e.g. "PK_Orders", unless a name is already set.
                                        if (tem_column.IsPrimaryKey && string.IsNullOrWhiteSpace(tem_column.Att_PrimaryKeyName))
                                        {
                                            tem_column.Att_PrimaryKeyName = string.Format("PK_{0}", dataTableattirbute.Att_Name);
                                        }
                                        #endregion

                                        #region 索引处理
                                        tem_column.Att_ISIndexes = att.Att_ISIndexes;
                                        // The index name defaults to IX_, the table name and the
                                        // property counter, e.g. the third property visited on
                                        // Orders gives "IX_Orders_3".
                                        if (tem_column.Att_ISIndexes && string.IsNullOrWhiteSpace(tem_column.Att_IndexesName))
                                        {
                                            tem_column.Att_IndexesName = string.Format("IX_{0}_{1}", dataTableattirbute.Att_Name, indexes_index);
                                        }
                                        #endregion

                                        #region 默认值处理
                                        tem_column.Att_DefaultValue = att.Att_DefaultValue;
                                        tem_column.Att_DefaultValue_ByOracle = att.Att_DefaultValue_ByOracle;
                                        tem_column.Att_DefaultValue_BySqlServer = att.Att_DefaultValue_BySqlServer;
                                        tem_column.Att_DefaultValue_BySQLite = att.Att_DefaultValue_BySQLite;
                                        tem_column.Att_DefaultValue_ByMySql = att.Att_DefaultValue_ByMySql;

                                        // Decimal digits are copied only for the fractional and
                                        // currency types listed; other types keep their previous
                                        // value.
                                        switch (tem_column.Att_DataType)
                                        {
                                            case DbType.Currency:
                                            case DbType.Decimal:
                                            case DbType.Double:
                                            case DbType.Single:
                                            case DbType.VarNumeric:
                                                tem_column.Att_DecimalDigit = att.Att_DecimalDigit;
                                                break;
                                        }

                                        // The generic default fills any vendor default left blank.
                                        // SQL Server gets it wrapped in parentheses: default "0"
                                        // on an Int32 column becomes "((0))", while "'N'" on a
                                        // String column becomes "('N')".
                                        if (!string.IsNullOrWhiteSpace(tem_column.Att_DefaultValue))
                                        {
                                            if (string.IsNullOrWhiteSpace(tem_column.Att_DefaultValue_ByOracle))
                                            {
                                                tem_column.Att_DefaultValue_ByOracle = tem_column.Att_DefaultValue;
                                            }
                                            if (string.IsNullOrWhiteSpace(tem_column.Att_DefaultValue_BySqlServer))
                                            {
                                                switch (tem_column.Att_DataType)
                                                {
                                                    case DbType.Byte:
                                                    case DbType.Boolean:
                                                    case DbType.Currency:
                                                    case DbType.Decimal:
                                                    case DbType.Double:
                                                    case DbType.Int16:
                                                    case DbType.Int32:
                                                    case DbType.Int64:
                                                    case DbType.SByte:
                                                    case DbType.Single:
                                                    case DbType.UInt16:
                                                    case DbType.UInt32:
                                                    case DbType.UInt64:
                                                    case DbType.VarNumeric:

                                                        tem_column.Att_DefaultValue_BySqlServer = string.Format("(({0}))", tem_column.Att_DefaultValue);
                                                        break;
                                                    default:
                                                        tem_column.Att_DefaultValue_BySqlServer = string.Format("({0})", tem_column.Att_DefaultValue);
                                                        break;
                                                }

                                            }
                                            if (string.IsNullOrWhiteSpace(tem_column.Att_DefaultValue_BySQLite))
                                            {
                                                tem_column.Att_DefaultValue_BySQLite = tem_column.Att_DefaultValue;
                                            }
                                            if (string.IsNullOrWhiteSpace(tem_column.Att_DefaultValue_ByMySql))
                                            {
                                                tem_column.Att_DefaultValue_ByMySql = tem_column.Att_DefaultValue;
                                            }
                                        }
                                        // A default-constraint name DF_<table>_<counter> is
                                        // generated only when some vendor default exists and no
                                        // name was set.
                                        if (string.IsNullOrWhiteSpace(tem_column.Att_DFName))
                                        {
                                            if (!string.IsNullOrWhiteSpace(tem_column.Att_DefaultValue_BySqlServer) || !string.IsNullOrWhiteSpace(tem_column.Att_DefaultValue_ByOracle) || !string.IsNullOrWhiteSpace(tem_column.Att_DefaultValue_BySQLite) || !string.IsNullOrWhiteSpace(tem_column.Att_DefaultValue_ByMySql))
                                            {
                                                tem_column.Att_DFName = string.Format("DF_{0}_{1}", dataTableattirbute.Att_Name, indexes_index);
                                            }
                                        }
                                        #endregion

                                        tem_column.Att_IsInDataBase = att.Att_IsInDataBase;
                                        tem_column.Extended_Property = att.Extended_Property;

                                        
                                    }
                                    catch (Exception )
                                    {
                                    }
                                    #endregion
                                }
                            }
                            #endregion

                            #region 批量处理数据类型
                            // Vendor-specific types still holding BigInt, the Oracle enum default,
                            // Blob or Decimal are treated as not set and derived from
                            // Att_DataType; this runs for every column, with or without
                            // attributes.
                            if (tem_column.Att_DataType_SqlServer == System.Data.SqlDbType.BigInt)
                            {
                                tem_column.Att_DataType_SqlServer = tem_column.Att_DataType.ToSqlDBType();
                            }
                            if (tem_column.Att_DataType_Oracle == default(Oracle.ManagedDataAccess.Client.OracleDbType))
                            {
                                tem_column.Att_DataType_Oracle = tem_column.Att_DataType.ToOracleType();
                            }
                            if (tem_column.Att_DataType_SQLite == Microsoft.Data.Sqlite.SqliteType.Blob)
                            {
                                tem_column.Att_DataType_SQLite = tem_column.Att_DataType.ToSQLiteType();
                            }
                            if (tem_column.Att_DataType_MySql == MySqlConnector.MySqlDbType.Decimal)
                            {
                                tem_column.Att_DataType_MySql = tem_column.Att_DataType.ToMySqlType();
                            }
                            #endregion

                            #region 批量处理是否允许为空或标识属性
                            // Identity columns are made non-nullable whatever the attribute said.
                            if (tem_column.IsIdentity)
                            {
                                tem_column.Att_AlowNULL = false;
                            }

                            Type columnType = column.PropertyType;
                            TypeCode typeCode = TypeCode.DBNull;
                            if (columnType.IsEnum)
                            {
                                if (!columnType.IsSubclassOf(typeof(Nullable)))
                                {
                                    tem_column.Att_AlowNULL = false;
                                }
                            }
                            else if (System.Enum.TryParse(columnType.Name, out typeCode))
                            {
                                // Value types are recognised by their type name parsing as a
                                // TypeCode. An int is named "Int32", and TypeCode.Int32 lies
                                // between SByte and DateTime, so the column becomes non-nullable.
                                // An int? is named "Nullable`1", which fails to parse and leaves
                                // the setting as it was. A string parses to TypeCode.String, which
                                // is outside the range.
                                if (typeCode == TypeCode.Boolean || (int)TypeCode.SByte <= (int)typeCode && (int)typeCode <= (int)TypeCode.DateTime)
                                {
                                    if (!columnType.IsSubclassOf(typeof(Nullable)))
                                    {
                                        tem_column.Att_AlowNULL = false;
                                    }
                                }
                            }
                            #endregion
                            #endregion
                        }
                    }
                    #endregion

                    // OrderBy is stable, so columns with the same ColumnIndex keep the
                    // base-class-first order built above.
                    dataTableattirbute.ListColumns = dataTableattirbute.ListColumns.OrderBy(c => c.ColumnIndex).ToList();

                    schema = dataTableattirbute;
                    this.DC.dic_Schema.Add(dicKey, schema);
                    // The stored mapping is rebuilt from the final columns, so it records each
                    // property name with its resolved database column name.
                    localTable.localColumns = dataTableattirbute.ListColumns.Select(c => new LocalColumn() { ColumnName = c.Att_Column, ColumnNameInDB = c.Att_DataSourceColumnName }).ToArray();
                    // this.GetType() is used here because type was walked up the hierarchy above.
                    this.Local_Att_Set(this.GetType().Name, localTable);
                }
            }

            return schema;

        }

        #region 自定义属性
        /// <summary>
        /// 重置属性值
        /// </summary>
        public void ResetValue()
        {
            // Only properties that are in the snapshot and writable are restored; with an empty
            // snapshot no value changes, but the status still becomes None.
            PropertyInfo[] properties = this.GetType().GetProperties();
            foreach (PropertyInfo p in properties)
            {
                if (this.dir_baseValue.ContainsKey(p.Name) && p.CanWrite)
                {
                    p.SetValue(this, this.dir_baseValue[p.Name], null);
                }
            }

            this._entityStatu = EEntityStatus.None;
        }

        /// <summary>
        /// 设置变更的属性
        /// </summary>
        public void SetChanged()
        {
            // The old snapshot is dropped first, so a Deleted entity is left with an empty
            // snapshot and keeps its status.
            this.dir_baseValue.Clear();
            if (_entityStatu == EEntityStatus.Deleted)
            {
                return;
            }
            // Properties holding an ITable collection are excluded; every other public property is
            // captured, including ones outside the schema.
            foreach (PropertyInfo p in this.GetType().GetProperties().Where(c => !this.ProIsEntitySet(c.Name)))
            {
                this.dir_baseValue.Add(p.Name, p.GetValue(this, null));
            }
            this._entityStatu = EEntityStatus.None;
            this.IsInitialValue = false;
        }

        /// <summary>
        /// Returns an empty array unless a subclass overrides it.
        /// </summary>
        public virtual CEntity[] OnCreated()
        {
            return new CEntity[] { };
        }

        /// <summary>
        /// 实体类是否和数据库关联属性转置
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        private bool ProIsEntitySet(string columnName)
        {
            // Unknown property names give false.
            PropertyInfo p = this.GetType().GetProperty(columnName);
            if (p == null)
            {
                return false;
            }
            return typeof(ITable).IsAssignableFrom(p.PropertyType);
        }

        /// <summary>
        /// 设置数据的状态
        /// </summary>
        public void SetStatu()
        {
            // Delete and Deleted are final here; no comparison turns them back into Insert,
            // Changed or None.
            if (_entityStatu == EEntityStatus.Delete || _entityStatu == EEntityStatus.Deleted)
            {
                return;
            }

            // An empty snapshot means no values were captured, or they were cleared, so the entity
            // counts as new.
            if (this.dir_baseValue.Count == 0)
            {
                _entityStatu = EEntityStatus.Insert;
                return;
            }

            if (this.GetChangeColumns().Length != 0)
            {
                this._entityStatu = EEntityStatus.Changed;
                return;
            }

            this._entityStatu = EEntityStatus.None;
        }

        public void SetStatu(EEntityStatus statu)
        {
            // Insert only clears the snapshot, so the next SetStatu() reports Insert. Changed goes
            // through SetChanged, which takes a new snapshot and sets None, and Delete goes
            // through Delete. Any other value is stored directly.
            switch (statu)
            {
                case EEntityStatus.Insert:
                    this.dir_baseValue.Clear();
                    break;
                case EEntityStatus.Delete:
                    this.Delete();
                    break;
                case EEntityStatus.Changed:
                    this.SetChanged();
                    break;
                default:
                    this._entityStatu = statu;
                    break;
            }
            this.IsInitialValue = false;
        }

        public EEntityStatus GetStatu()
        {
            // The status is recomputed before it is returned, so it reflects property edits made
            // since the snapshot.
            this.SetStatu();
            return this._entityStatu;
        }

        /// <summary>
        /// 数据是否被修改
        /// </summary>
        /// <returns></returns>
        public bool IsChange()
        {
            // Insert, Delete, Deleted and Changed all count as changes.
            return this.GetStatu() != EEntityStatus.None;
        }

        /// <summary>
        /// 被修改的列
        /// </summary>
        /// <returns></returns>
        internal string[] GetChangeColumns()
        {
            List<string> columns = new List<string>();
            // For a new entity the snapshot is cleared, so each column is compared with null: a
            // set string or a non-nullable value such as 0 is listed, while a null property is
            // not.
            if (_entityStatu == EEntityStatus.Insert)
            {
                this.dir_baseValue.Clear();
            }
            // Only columns stored in the database are compared.
            var list_columns = this.GetSchema().ListColumns.Where(c => c.Att_IsInDataBase).ToList();
            foreach (var c in list_columns)
            {
                var value = this.GetValue(c.Att_Column);
                var baseValue = this.GetDefaultValue(c.Att_Column);
                // ChangedAllColumn lists every column without comparing values.
                if (this._entityStatu == EEntityStatus.ChangedAllColumn)
                {
                    columns.Add(c.Att_Column);
                }
                else if (value is Array)
                {
                    // Arrays such as byte[] are compared through Array_Extend.IsEquals rather than
                    // by reference.
                    if (!ClassLibrary.Array_Extend.IsEquals(value as Array, baseValue as Array))
                    {
                        columns.Add(c.Att_Column);
                    }
                }
                else if (!object.Equals(value, baseValue))
                {
                    columns.Add(c.Att_Column);
                }
            }
            // The status is updated here only from None; other statuses are left for SetStatu to
            // decide.
            if (this._entityStatu == EEntityStatus.None)
            {
                if (columns.Count == 0)
                {
                    this._entityStatu = EEntityStatus.None;
                }
                else
                {
                    this._entityStatu = EEntityStatus.Changed;
                }
            }
            return columns.ToArray();
        }

        internal object GetDefaultValue(string columnsName)
        {
            // Returns the snapshot value, or null when the column was never captured.
            if (this.dir_baseValue.ContainsKey(columnsName))
            {
                return this.dir_baseValue[columnsName];
            }
            return null;
        }

        /// <summary>
        /// Snapshot of property values keyed by property name; SetChanged fills it, and it is
        /// cleared for new entities.
        /// </summary>
        private readonly Dictionary<string, object> dir_baseValue = new Dictionary<string, object>();

        /// <summary>
        /// New entities start as Insert until SetChanged takes a snapshot.
        /// </summary>
        private EEntityStatus _entityStatu = EEntityStatus.Insert;


        public void Delete()
        {
            // Only marks the entity, and SetStatu() keeps this status afterwards.
            this._entityStatu = EEntityStatus.Delete;
        }
        #endregion
    }
}
