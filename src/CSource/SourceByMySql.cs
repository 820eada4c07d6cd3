/*
 * Keeps a MySQL database in line with the table, view and procedure metadata held in attribute
 * objects, and writes entity inserts, updates and deletes through a caller-supplied command. Every
 * statement runs through the shared DataContext in DC, which also logs and saves, so DC must be
 * set before any method is called. CheckTable reads the live columns from information_schema
 * through GetColumns, drops primary keys, defaults and indexes the metadata no longer declares,
 * creates or alters tables and columns, then adds missing keys, indexes and defaults. Column DDL
 * comes from GetColumnSql and GetDataSourceTypeName, and parameters for the data methods come from
 * GetParameter. Backup, restore, connection change, database drop and view listing throw
 * NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BaseLibrary.CDataContext.CAttribute;
using BaseLibrary.CDataContext.CSource;
using BaseLibrary.ClassLibrary;

using MySqlConnector;

namespace BaseLibrary.CDataContext.CSource
{
    /// <summary>
    /// MySQL implementation of ISource; it holds no state of its own beyond the DC context, so
    /// every schema read and change goes straight to the database.
    /// </summary>
    class SourceByMySql : ISource
    {
        /// <summary>
        /// Context used for every query, RunSql call, log entry and entity save; nothing here
        /// checks it for null.
        /// </summary>
        public DataContext DC { get; set; }

        /// <summary>
        /// Maps integer types to MySQL type names, signed and unsigned alike to the same name, and
        /// NewDecimal and String to decimal and char; every other type falls back to its enum
        /// name, for example VarChar gives "VarChar".
        /// </summary>
        private string GetDataSourceTypeName(MySqlDbType AppDataType)
        {
            switch (AppDataType)
            {
                case MySqlDbType.Byte:
                case MySqlDbType.UByte:
                    return "tinyint";
                case MySqlDbType.Int16:
                case MySqlDbType.UInt16:
                    return "smallint";
                case MySqlDbType.Int24:
                case MySqlDbType.UInt24:
                    return "mediumint";
                case MySqlDbType.Int32:
                case MySqlDbType.UInt32:
                    return "int";
                case MySqlDbType.Int64:
                case MySqlDbType.UInt64:
                    return "bigint";
                case MySqlDbType.NewDecimal:
                    return "decimal";
                case MySqlDbType.String:
                    return "char";
                default:
                    return EnumEx.GetName<MySqlDbType>(AppDataType);
            }
        }

        /// <summary>
        /// Builds a column definition such as "Name VarChar(255) NULL ". VarChar or Text with
        /// length 0 or int.MaxValue gets 255, and Decimal or NewDecimal with a length outside 1 to
        /// 65 gets precision 18. For example length 0 with 2 decimal digits on NewDecimal gives
        /// "Amount decimal(18,2) NOT NULL ". It also writes back to the attribute: the corrected
        /// length, and AlowNULL set to false on identity columns.
        /// </summary>
        public string GetColumnSql(DataColumnAttirbute column, bool isAdd = true, bool IncludeNullTag = true)
        {
            string _sql = column.Att_DataSourceColumnName + " " + GetDataSourceTypeName(column.Att_DataType_MySql);
            switch (column.Att_DataType_MySql)
            {
                case MySqlDbType.VarChar:
                case MySqlDbType.Text:
                    if (column.Att_DataLength == 0 || column.Att_DataLength == int.MaxValue)
                        _sql += "(255)";
                    else
                        _sql += string.Format("({0})", column.Att_DataLength);
                    break;
                case MySqlDbType.Decimal:
                case MySqlDbType.NewDecimal:
                    // This assignment changes the caller's attribute, so later comparisons in
                    // CheckTable see 18 rather than the declared length.
                    if (column.Att_DataLength < 1 || column.Att_DataLength > 65)
                        column.Att_DataLength = 18;
                    _sql += string.Format("({0},{1})", column.Att_DataLength, column.Att_DecimalDigit);
                    break;
            }
            // Identity columns are forced NOT NULL before the null tag is written, because the tag
            // reads Att_AlowNULL.
            if (column.IsIdentity)
            {
                column.Att_AlowNULL = false;
            }
            // With IncludeNullTag false no tag is written, which leaves MySQL's default of
            // allowing NULL; CheckTable relies on this when it adds a NOT NULL column to a table
            // that already has rows.
            if (IncludeNullTag) _sql += column.Att_AlowNULL ? " NULL " : " NOT NULL ";
            if (column.IsIdentity)//自增
            {
                _sql += " AUTO_INCREMENT ";
            }
            return _sql;
        }

        /// <summary>
        /// Returns a constraint clause for the first column flagged as primary key only; a
        /// composite key yields just its first column, and a table with no key yields an empty
        /// string.
        /// </summary>
        public string GetPrimaryKeySql(DataTableattirbute table)
        {
            foreach (DataColumnAttirbute item in table.ListColumns.Where(c => (c as DataColumnAttirbute).IsPrimaryKey))
            {
                return string.Format("CONSTRAINT {0} PRIMARY KEY ({1})", item.Att_PrimaryKeyName, item.Att_DataSourceColumnName);
            }
            return "";
        }

        /// <summary>
        /// For each table it works in fixed phases: drop stored primary keys, defaults and indexes
        /// that the metadata does not declare, then create the table or add and alter columns, then
        /// add the missing primary key, indexes and defaults. Drops come first so that a later
        /// MODIFY or ADD does not clash with old constraints. Failures in the drop and
        /// add-constraint steps are logged and skipped, while CREATE TABLE and the column add
        /// statements are not caught.
        /// </summary>
        public void CheckTable(DataTableattirbute[] tables)
        {
            var TableColumn = GetTables();
            foreach (var scheme in tables)
            {
                // One row per live column and index pair, read from information_schema; an empty
                // array means the table does not exist yet.
                var columns = GetColumns(scheme.Att_Name);
                // Once set, reGet stays true for the rest of this table, so every later checkpoint
                // reloads the columns from the database.
                bool reGet = false;
                //检查主键
                foreach (var pk_Source in columns.Where(c => !string.IsNullOrWhiteSpace(c.PrimaryKeyName)))
                {
                    // A stored primary key column survives only if the metadata has a key column
                    // with the same name; otherwise the whole key is dropped, since MySQL drops a
                    // primary key as a unit.
                    if (scheme.ListColumns.Select(c => c as DataColumnAttirbute).Count(c => c.Att_DataSourceColumnName == pk_Source.ColumnName && c.IsPrimaryKey) <= 0)
                    {
                        try
                        {
                            DC.RunSql(string.Format("ALTER TABLE {0} DROP PRIMARY KEY", scheme.Att_Name));
                        }
                        catch (Exception ex) { DC.WriteLog(ex.Message, EAFLog.MsgType.Error, true); }//删除主键
                        reGet = true;
                    }
                }
                if (reGet) columns = GetColumns(scheme.Att_Name);
                //检查默认值
                foreach (var co_Source in columns.Where(c => c.DefaultValue != null))
                {
                    // A stored default survives only when some declared column of that name has an
                    // equal Att_DefaultValue, compared as the values returned by
                    // information_schema.
                    if (scheme.ListColumns.Select(c => c as DataColumnAttirbute).Count(c => c.Att_DataSourceColumnName == co_Source.ColumnName && c.Att_DefaultValue == co_Source.DefaultValue) <= 0)
                    {
                        try
                        {
                            DC.RunSql(string.Format("ALTER TABLE {0} ALTER {1} DROP DEFAULT", scheme.Att_Name, co_Source.ColumnName));
                        }
                        catch (Exception ex) { DC.WriteLog(ex.Message, EAFLog.MsgType.Error, true); }//删除默认值
                        reGet = true;
                    }
                }
                if (reGet) columns = GetColumns(scheme.Att_Name);
                //检查索引
                foreach (var ix_Source in columns.Where(c => c.Indexes_Name != null))
                {
                    // An index survives only when a declared column has the same index name, the
                    // same column name and Att_ISIndexes set.
                    if (scheme.ListColumns.Select(c => c as DataColumnAttirbute).Count(c => c.Att_IndexesName == ix_Source.Indexes_Name && c.Att_DataSourceColumnName == ix_Source.ColumnName && c.Att_ISIndexes) <= 0)
                    {
                        try
                        {
                            DC.RunSql(string.Format("DROP INDEX {0} ON {1}", ix_Source.Indexes_Name, scheme.Att_Name));
                        }
                        catch (Exception ex) { DC.WriteLog(ex.Message, EAFLog.MsgType.Error, true); }//删除索引
                        reGet = true;
                    }
                }
                if (reGet) columns = GetColumns(scheme.Att_Name);
                // No live columns means the table is missing, so it is created with all stored
                // columns and, if any column is a key, a PRIMARY KEY clause on the first such
                // column.
                if (columns == null || columns.Length == 0)
                {
                    //No Tables
                    DC.RunSql(string.Format("create table {0} ({1} {2})", scheme.Att_Name, string.Join(",", scheme.ListColumns.Where(c => c.Att_IsInDataBase).Select(c => GetColumnSql(c as DataColumnAttirbute)).ToArray()), scheme.ListColumns.Count(c => (c as DataColumnAttirbute).IsPrimaryKey) == 0 ? "" : ", PRIMARY KEY (" + scheme.ListColumns.Where(c => (c as DataColumnAttirbute).IsPrimaryKey).FirstOrDefault().Att_DataSourceColumnName + " )"));
                    // A fresh entity instance is made by reflection so that its OnCreated rows can
                    // be saved as initial data; a failed save is logged and the check carries on.
                    var model = System.Reflection.Assembly.GetAssembly(scheme.Type).CreateInstance(scheme.Type.FullName) as CEntity;
                    try
                    {
                        DC.Save(model.OnCreated().ToList());
                    }
                    catch (Exception ex) { DC.WriteLog(ex, true); }
                    reGet = true;
                }
                else
                {
                    foreach (DataColumnAttirbute column in scheme.ListColumns.Where(c => c.Att_IsInDataBase))
                    {
                        // Column names are matched without regard to case, so "UserName" in the
                        // metadata finds "username" in the database.
                        CSYS_TableColumn colInSource = columns.FirstOrDefault(c => c.ColumnName.ToUpper() == column.Att_DataSourceColumnName.ToUpper());
                        if (colInSource == null)//add column
                        {
                            // A nullable column can be added in one statement because existing
                            // rows simply get NULL.
                            if (column.Att_AlowNULL)
                            {
                                DC.RunSql(string.Format("ALTER table {0} ADD {1}", scheme.Att_Name, GetColumnSql(column, true)));
                            }
                            else
                            {
                                // A NOT NULL column is added in three steps: first without a null
                                // tag, then every existing row is set to the value a new entity
                                // instance holds for that property, then the column is switched to
                                // its full definition with NOT NULL. Adding it as NOT NULL at once
                                // would leave existing rows with no value chosen by the entity.
                                DC.RunSql(string.Format("ALTER table {0} ADD {1}", scheme.Att_Name, GetColumnSql(column, true, false)));
                                var defaultValue = (System.Reflection.Assembly.GetAssembly(scheme.Type).CreateInstance(scheme.Type.FullName) as CEntity).GetValue(column.Att_Column);
                                DC.RunSql("Update "+scheme.Att_Name+" set "+column.Att_DataSourceColumnName + "={0}", defaultValue);
                                DC.RunSql(string.Format("ALTER table {0} MODIFY column {1}", scheme.Att_Name, GetColumnSql(column, false)));
                            }
                            reGet = true;
                        }
                        else if (
                            colInSource.ColumnDataType.ToLower() != GetDataSourceTypeName(column.Att_DataType_MySql).ToLower() ||
                            (colInSource.ColumnDataLength != column.Att_DataLength && column.Att_DataLength > 0 && colInSource.ColumnDataLength > 0) ||
                            colInSource.IsIndentity != column.IsIdentity ||
                            (colInSource.IsNullAble != column.Att_AlowNULL && !column.IsIdentity)
                            )//Alter column
                        {
                            try
                            {
                                // Dropping the old default and index has its own try so that a
                                // failure there is logged and the MODIFY below still runs.
                                try
                                {
                                    if (!string.IsNullOrWhiteSpace(colInSource.DF_Name))
                                        DC.RunSql(string.Format("ALTER TABLE {0} DROP CONSTRAINT {1}", scheme.Att_Name, colInSource.DF_Name));
                                    if (!string.IsNullOrWhiteSpace(colInSource.Indexes_Name))
                                        DC.RunSql(string.Format("DROP INDEX {1} ON {0}", scheme.Att_Name, colInSource.Indexes_Name));
                                }
                                catch (Exception ex) { DC.WriteLog(ex, true); }
                                // When a nullable column becomes NOT NULL, existing NULL rows are
                                // filled first with the new entity's value for that property,
                                // since MODIFY would fail on rows that still hold NULL.
                                if (colInSource.IsNullAble && !column.Att_AlowNULL)
                                {
                                    var defaultValue = (System.Reflection.Assembly.GetAssembly(scheme.Type).CreateInstance(scheme.Type.FullName) as CEntity).GetValue(column.Att_Column);
                                    DC.RunSql("Update " + scheme.Att_Name + " set " + column.Att_DataSourceColumnName + "={0} where " + column.Att_DataSourceColumnName + " is null", defaultValue);
                                }
                                DC.RunSql(string.Format("ALTER table {0} MODIFY column {1}", scheme.Att_Name, GetColumnSql(column, false)));
                            }
                            catch (Exception ex) { DC.WriteLog(ex, true); }
                            reGet = true;
                        }

                        // Reloading after each changed column keeps the next column's comparison
                        // and the phases below working from the current table.
                        if (reGet) columns = GetColumns(scheme.Att_Name);
                    }
                }
                if (reGet) columns = GetColumns(scheme.Att_Name);
                foreach (DataColumnAttirbute column in scheme.ListColumns.Where(c => (c as DataColumnAttirbute).IsPrimaryKey && c.Att_IsInDataBase))
                {
                    // A key is added only when no live column reports one; the check reads the
                    // columns loaded above.
                    if (columns.Count(c => !string.IsNullOrWhiteSpace(c.PrimaryKeyName)) <= 0)
                    {
                        try { DC.RunSql(string.Format("ALTER TABLE {0}  ADD CONSTRAINT {1} PRIMARY KEY ({2})", scheme.Att_Name, column.Att_PrimaryKeyName, column.Att_DataSourceColumnName)); }
                        catch (Exception ex) { DC.WriteLog(ex.Message, EAFLog.MsgType.Error, true); }
                    }
                }
                //检查索引
                foreach (DataColumnAttirbute ix in scheme.ListColumns.Where(c => (c as DataColumnAttirbute).Att_ISIndexes && c.Att_IsInDataBase))
                {
                    // An index is added when no live row carries the declared index name,
                    // regardless of which column it is on.
                    if (columns.Count(c => c.Indexes_Name == ix.Att_IndexesName) <= 0)
                    {
                        try
                        {
                            DC.RunSql(string.Format("alter table {0} add index {1} ({2})", scheme.Att_Name, ix.Att_IndexesName, ix.Att_DataSourceColumnName));
                        }
                        catch (Exception ex) { DC.WriteLog(ex.Message, EAFLog.MsgType.Error, true); }
                    }
                }
                foreach (DataColumnAttirbute df in scheme.ListColumns.Where(c => (c as DataColumnAttirbute).Att_DefaultValue_ByMySql != null && c.Att_IsInDataBase))
                {
                    // The default is set when the live default for that column differs from
                    // Att_DefaultValue_ByMySql. In the format, {0} is the table, {3} the column
                    // and {2} the default text, which goes into the SQL as written.
                    if (columns.Count(c => c.ColumnName == df.Att_DataSourceColumnName && c.DefaultValue == df.Att_DefaultValue_ByMySql) == 0)
                    {
                        try { DC.RunSql(string.Format("ALTER TABLE {0} ALTER {3} SET DEFAULT {2}", scheme.Att_Name, df.Att_DFName, df.Att_DefaultValue_ByMySql, df.Att_DataSourceColumnName)); }
                        catch (Exception ex) { DC.WriteLog(ex.Message, EAFLog.MsgType.Error, true); }
                    }
                }
            }
        }

        /// <summary>
        /// Only views with MySQL select text are handled; a view with no stored definition is
        /// created.
        /// </summary>
        public void CheckView(DataViewAttribute[] views)
        {
            foreach (var view in views.Where(c => !string.IsNullOrWhiteSpace(c.Select_sqlMySql)))
            {
                // FirstOrDefault gives null when the view does not exist, which counts as blank
                // below.
                var _source_sql = DC.GetList<string>("select VIEW_DEFINITION from information_schema.VIEWS where TABLE_SCHEMA=database() and TABLE_NAME={0}", view.Att_Name).FirstOrDefault();
                var _my_sql = string.Format("Create View {0} as {1}", view.Att_Name, view.Select_sqlMySql);
                if (string.IsNullOrWhiteSpace(_source_sql))
                {
                    DC.RunSql(_my_sql);
                }
                else
                {
                    // The full "Create View" statement is compared as text with the stored
                    // definition, and any difference leads to a drop followed by a fresh create.
                    if (_my_sql != _source_sql)
                    {
                        DC.RunSql(string.Format("drop view {0}", view.Att_Name));
                        DC.RunSql(_my_sql);
                    }
                }
            }
        }
        /// <summary>
        /// Same name and type text as GetColumnSql, but with no null tag, no AUTO_INCREMENT and no
        /// decimal precision, and it does not change the attribute; CheckModule uses it for
        /// procedure parameters, for example "p_name VarChar(255)".
        /// </summary>
        public string GetColumnNameAndType(DataColumnAttirbute column)
        {
            string _sql = column.Att_DataSourceColumnName + " " + GetDataSourceTypeName(column.Att_DataType_MySql);
            switch (column.Att_DataType_MySql)
            {
                case MySqlDbType.VarChar:
                case MySqlDbType.Text:
                    if (column.Att_DataLength == 0 || column.Att_DataLength == int.MaxValue)
                        _sql += "(255)";
                    else
                        _sql += string.Format("({0})", column.Att_DataLength);
                    break;
            }
            return _sql;
        }

        /// <summary>
        /// Creates each procedure from Module_SqlMySql; a stored one whose body differs is dropped
        /// and created again.
        /// </summary>
        public void CheckModule(SqlModuleAttribute[] modules)
        {
            foreach (var module in modules)
            {
                // The stored body comes from information_schema.ROUTINES, or null when no routine
                // of that name exists.
                string body = DC.GetList<string>("select ROUTINE_DEFINITION from information_schema.ROUTINES where ROUTINE_SCHEMA=database() and ROUTINE_NAME={0}", module.Att_Name).FirstOrDefault();
                List<string> param = new List<string>();
                foreach (var module_param in module.List_Param)
                {
                    // Output maps to OUT and InputOutput to INOUT; every other direction,
                    // ReturnValue included, becomes IN.
                    string direction = module_param.Att_Direction == ParameterDirection.Output ? "OUT " : module_param.Att_Direction == ParameterDirection.InputOutput ? "INOUT " : "IN ";
                    // A temporary column attribute is built so that the parameter's name, length
                    // and type go through the same type text as table columns.
                    param.Add(direction + GetColumnNameAndType(new DataColumnAttirbute() { Att_Column = module_param.Att_Name, Att_DataSourceColumnName = module_param.Att_Name, Att_DataLength = module_param.Att_DataLength, Att_DataType = module_param.Att_DataType, Att_DataType_MySql = module_param.Att_DataType_MySql }));
                }
                // Bodies are compared after trimming, so leading or trailing whitespace alone does
                // not cause a drop and create. A difference in the parameter list alone is not
                // detected.
                if (body == null || body.Trim() != $"{module.Module_SqlMySql}".Trim())
                {
                    if (body != null)
                        DC.RunSql(string.Format("DROP PROCEDURE {0}", module.Att_Name));
                    DC.RunSql(string.Format("CREATE PROCEDURE {0}({1}) {2}", module.Att_Name, string.Join(" , ", param.ToArray()), module.Module_SqlMySql));
                }
            }
        }

        /// <summary>
        /// Returns one row per column and index pair: the left join on STATISTICS repeats a column
        /// once for each index it belongs to and gives one row with a null index when it has none.
        /// Length is CHARACTER_MAXIMUM_LENGTH, or NUMERIC_PRECISION for decimal columns.
        /// PrimaryKeyName is the literal 'PRI' or null, and the PRIMARY index is reported as null
        /// so that only secondary indexes appear in Indexes_Name. schemaName is not used; the
        /// current database() is always searched.
        /// </summary>
        public CSYS_TableColumn[] GetColumns(string tableName, string schemaName = null)
        {
            return DC.GetList<CSYS_TableColumn>("select \r\n\tt1.TABLE_NAME as tableName,\r\n\tt1.COLUMN_NAME as columnName,\r\n\tt1.DATA_TYPE as columnDataType,\r\n\tifnull(t1.CHARACTER_MAXIMUM_LENGTH, case t1.DATA_TYPE when 'decimal' then t1.NUMERIC_PRECISION end) as columnDataLength,\r\n\tt1.IS_NULLABLE= 'YES' as isNullAble,\r\n\tcase t1.EXTRA when 'auto_increment' then 1 else 0 end as IsIndentity,\r\n    case t1.COLUMN_KEY when 'PRI' then 'PRI' else null end as PrimaryKeyName,\r\n\tt1.COLUMN_DEFAULT as defaultValue,\r\n\tcase t2.INDEX_NAME when 'PRIMARY' then null else t2.INDEX_NAME end as Indexes_Name,\r\nt1.COLUMN_COMMENT as Extended_Property\r\nfrom information_schema.COLUMNS as t1 \r\nleft join information_schema.STATISTICS as t2 on t2.TABLE_SCHEMA=t1.TABLE_SCHEMA and t2.TABLE_NAME=t1.TABLE_NAME and t2.COLUMN_NAME=t1.COLUMN_NAME\r\nwhere t1.TABLE_SCHEMA=database() and t1.TABLE_NAME={0}", tableName).ToArray();
        }

        /// <summary>
        /// Lists table names in the current database only.
        /// </summary>
        public CSYS_Table[] GetTables()
        {
            return DC.GetList<CSYS_Table>(@"select TABLE_NAME as 'tableName' from information_schema.TABLES  where TABLE_SCHEMA=database()").ToArray();
        }

        /// <summary>
        /// Reads trigger name, table and action text for the current database.
        /// </summary>
        public CSYS_TRIGGER[] GetTrigger()
        {
            return DC.GetList<CSYS_TRIGGER>("select TRIGGER_NAME as TriggerName, EVENT_OBJECT_TABLE as TableName, ACTION_STATEMENT as `Sql` from information_schema.TRIGGERS where TRIGGER_SCHEMA=database()").ToArray();
        }

        public void Insert<T>(T _entity, IDbCommand command)
        {
            var model = _entity as CEntity;

            command.Parameters.Clear();
            var tableScheme = model.GetSchema() as DataTableattirbute;
            var insertValues = new List<string>();
            var insertColumns = new List<string>();
            for (int i = 0; i < tableScheme.ListColumns.Count(); i++)
            {
                if (!tableScheme.ListColumns[i].Att_IsInDataBase || (tableScheme.ListColumns[i] as DataColumnAttirbute).IsIdentity) continue;
                insertColumns.Add(tableScheme.ListColumns[i].Att_DataSourceColumnName);
                insertValues.Add(string.Format("@value{0}", i));
                command.Parameters.Add(GetParameter(string.Format("@value{0}", i), model.GetValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));
            }
            command.CommandText = string.Format(@"insert into {0}({1}) values({2})", tableScheme.Att_Name, string.Join(" , ", insertColumns.ToArray()), string.Join(" , ", insertValues.ToArray()));
            // The first identity column, if any, receives the generated key after the insert.
            var columnIsIndentity = tableScheme.ListColumns.Select(c => c as DataColumnAttirbute).FirstOrDefault(c => c.IsIdentity);
            try
            {
                if (columnIsIndentity != null)
                {
                    // Appending "select @@identity" makes ExecuteScalar return the id MySQL
                    // generated for this insert in the same session, and that value is then
                    // written into the entity.
                    command.CommandText += ";select @@identity";
                    DC.WriteLog(command.CommandText, EAFLog.MsgType.INFO, DC.IsDebug);
                    object value = command.ExecuteScalar();
                    model.SetValue(columnIsIndentity.Att_Column, value);
                }
                else
                {
                    DC.WriteLog(command.CommandText, EAFLog.MsgType.INFO, DC.IsDebug);
                    command.ExecuteNonQuery(); ;
                }
                // The entity is marked unchanged only when the command succeeded; on failure the
                // error is logged and rethrown, and the entity keeps its previous status.
                model.SetStatu(EEntityStatus.None);
            }
            catch (Exception ex)
            {
                // The SQL text is logged with the error and the exception is rethrown, so the
                // caller's transaction handling sees the failure.
                DC.WriteLog(command.CommandText, ex.Message, EAFLog.MsgType.Error, true);
                throw;
            }
        }
        /// <summary>
        /// Writes only changed stored columns and picks the WHERE clause in this order: the primary
        /// key if there is one, otherwise every stored column if there is no identity column,
        /// otherwise the identity column. Old values come from GetDefaultValue, so a row whose key
        /// was changed is still found under its earlier key.
        /// </summary>
        public void Update<T>(T _entity, IDbCommand command)
        {
            var model = _entity as CEntity;
            command.Parameters.Clear();
            var tableScheme = model.GetSchema();
            var col_id = tableScheme.ListColumns.Select(c => c as DataColumnAttirbute).FirstOrDefault(c => c.IsIdentity);
            // The primary key column found here is what selects the key branch below, even though
            // the variable is named after status.
            var col_Statu = tableScheme.ListColumns.Select(c => c as DataColumnAttirbute).FirstOrDefault(c => c.IsPrimaryKey);
            List<string> updateValues = new List<string>();
            List<string> wheres = new List<string>();
            var changeColumnNames = model.GetChangeColumns();
            if (changeColumnNames.Count() == 0) return;//记录没有变化
            if (col_Statu != null)
            {
                for (int i = 0; i < tableScheme.ListColumns.Count(); i++)
                {
                    // The key column itself is never in the SET list, so a change to the key is
                    // not written by this branch.
                    if (!tableScheme.ListColumns[i].Att_IsInDataBase || tableScheme.ListColumns[i] as DataColumnAttirbute == col_Statu) continue;
                    if (changeColumnNames.Count(c => c == tableScheme.ListColumns[i].Att_Column) == 0) continue;
                    updateValues.Add(string.Format("{0}=@value{1}", tableScheme.ListColumns[i].Att_DataSourceColumnName, i));
                    command.Parameters.Add(GetParameter(string.Format("@value{0}", i), model.GetValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));
                }
                wheres.Add(string.Format("{0}=@oldValue", col_Statu.Att_DataSourceColumnName));
                command.Parameters.Add(GetParameter(string.Format("@oldValue"), model.GetDefaultValue(col_Statu.Att_Column), col_Statu));
            }
            else if (col_id == null)
            {
                for (int i = 0; i < tableScheme.ListColumns.Count; i++)
                {
                    if (!tableScheme.ListColumns[i].Att_IsInDataBase || changeColumnNames.Count(c => c == tableScheme.ListColumns[i].Att_Column) == 0) continue;
                    updateValues.Add(string.Format("{0}=@value{1}", tableScheme.ListColumns[i].Att_DataSourceColumnName, i));
                    command.Parameters.Add(GetParameter(string.Format("@value{0}", i), model.GetValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));
                }
                // With neither a key nor an identity column, the row is matched on all stored
                // columns using their old values; a null old value becomes "is null", since "=
                // NULL" never matches in SQL.
                for (int i = 0; i < tableScheme.ListColumns.Count(); i++)
                {
                    if (!tableScheme.ListColumns[i].Att_IsInDataBase) continue;
                    if (model.GetDefaultValue(tableScheme.ListColumns[i].Att_Column) == null)
                    {
                        wheres.Add(string.Format("{0} is null", tableScheme.ListColumns[i].Att_DataSourceColumnName));
                    }
                    else
                    {
                        wheres.Add(string.Format("{0}=@oldValue{1}", tableScheme.ListColumns[i].Att_DataSourceColumnName, i));
                        command.Parameters.Add(GetParameter(string.Format("@oldValue{0}", i), model.GetDefaultValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));
                    }
                }
            }
            else
            {
                for (int i = 0; i < tableScheme.ListColumns.Count(); i++)
                {
                    if (!tableScheme.ListColumns[i].Att_IsInDataBase || (tableScheme.ListColumns[i] as DataColumnAttirbute) == col_id || changeColumnNames.Count(c => c == tableScheme.ListColumns[i].Att_Column) == 0) continue;
                    updateValues.Add(string.Format("{0}=@value{1}", tableScheme.ListColumns[i].Att_DataSourceColumnName, i));
                    command.Parameters.Add(GetParameter(string.Format("@value{0}", i), model.GetValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));
                }
                wheres.Add(string.Format("{0}=@oldValue", col_id.Att_DataSourceColumnName));
                command.Parameters.Add(GetParameter(string.Format("@oldValue"), model.GetDefaultValue(col_id.Att_Column), col_id));
            }
            // Also returns when the only changes are in columns excluded above, so nothing is
            // executed and the entity status is left unchanged.
            if (updateValues.Count == 0) return;//只有键列变化
            command.CommandText = string.Format(@"update {0} set {1} where {2}", tableScheme.Att_Name, string.Join(" , ", updateValues.ToArray()), string.Join(" and ", wheres.ToArray()));
            try
            {
                DC.WriteLog(command.CommandText, EAFLog.MsgType.INFO, DC.IsDebug);
                command.ExecuteNonQuery();
                // Status is reset only after the UPDATE succeeded; on failure the error is logged
                // and rethrown.
                model.SetStatu();
            }
            catch (Exception ex)
            {
                DC.WriteLog(command.CommandText, ex.Message, EAFLog.MsgType.Error, true);
                throw;
            }
        }
        /// <summary>
        /// A null value for a non-nullable string column becomes an empty string, and any other
        /// null becomes DBNull.Value. A DateTime equal to DateTime.MinValue on a Date, DateTime or
        /// DateTime2 parameter is replaced with the current local time. DbType here is the one the
        /// connector derives from the MySqlDbType given to the constructor.
        /// </summary>
        public IDbDataParameter GetParameter(string parameterName, object value, DataColumnAttirbute column)
        {
            if (value == null && !column.Att_AlowNULL && column.Att_DataType == DbType.String)
            {
                value = "";
            }
            MySqlParameter parameter = new MySqlParameter(parameterName, column.Att_DataType_MySql) { Value = value, IsNullable = column.Att_AlowNULL };
            if (value == null)
            {
                parameter.Value = DBNull.Value;
            }
            else
            {
                if (parameter.DbType == DbType.Date || parameter.DbType == DbType.DateTime || parameter.DbType == DbType.DateTime2)
                {
                    DateTime? _v = parameter.Value as DateTime?;
                    if (_v.HasValue && _v == DateTime.MinValue)
                    {
                        parameter.Value = DateTime.Now;
                    }
                }
            }
            return parameter;
        }

        public IDbDataParameter GetParameter(int index, object value, DataColumnAttirbute column)
        {
            if (value == null && !column.Att_AlowNULL && column.Att_DataType == DbType.String)
            {
                value = "";
            }
            MySqlParameter parameter = new MySqlParameter(string.Format("@value{0}", index), column.Att_DataType_MySql) { SourceColumn = column.Att_DataSourceColumnName, Value = value, IsNullable = column.Att_AlowNULL };
            if (value == null)
            {
                parameter.Value = DBNull.Value;
            }
            else
            {
                if (parameter.DbType == DbType.Date || parameter.DbType == DbType.DateTime || parameter.DbType == DbType.DateTime2)
                {
                    DateTime? _v = parameter.Value as DateTime?;
                    if (_v.HasValue && _v == DateTime.MinValue)
                    {
                        parameter.Value = DateTime.Now;
                    }
                }
            }
            return parameter;
        }
        /// <summary>
        /// Without an identity column the row is matched on every stored column with its current
        /// value, a null one with "is null"; with one, only the identity column's loaded value is used.
        /// </summary>
        public void Delete<T>(T _entity, IDbCommand command)
        {
            var model = _entity as CEntity;
            command.Parameters.Clear();
            var tableScheme = model.GetSchema();
            var col_id = tableScheme.ListColumns.Select(c => c as DataColumnAttirbute).FirstOrDefault(c => c.IsIdentity);
            string _sql = "delete from " + tableScheme.Att_Name + " where ";
            if (col_id == null)
            {
                // Text and parameters share the @value index from ListColumns, so each
                // "=@value{i}" placeholder finds its parameter; columns that are null get "is
                // null" and need none.
                command.CommandText = _sql + string.Join(" and ", tableScheme.ListColumns.Where(c => c.Att_IsInDataBase).Select(c => c.Att_DataSourceColumnName + (model.GetValue(c.Att_Column) == null ? " is null" : "=@value" + tableScheme.ListColumns.IndexOf(c).ToString())));
                for (int i = 0; i < tableScheme.ListColumns.Count; i++)
                {
                    command.Parameters.Add(GetParameter(string.Format("@value{0}", i), model.GetValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));
                }
            }
            else
            {
                command.CommandText = _sql + string.Format("{0}=@value", col_id.Att_DataSourceColumnName);
                // The identity value comes from GetDefaultValue, the same old-value source Update
                // uses.
                command.Parameters.Add(GetParameter(string.Format("@value"), model.GetDefaultValue(col_id.Att_Column), col_id));
            }
            try
            {
                DC.WriteLog(command.CommandText, EAFLog.MsgType.INFO, DC.IsDebug);
                command.ExecuteNonQuery();
                // Status is set to Deleted only after the command ran without error; the count of
                // affected rows is not checked.
                model.SetStatu(EEntityStatus.Deleted);
            }
            catch (Exception ex)
            {
                DC.WriteLog(command.CommandText, ex.Message, EAFLog.MsgType.Error, true);
                throw;
            }
        }

        /// <summary>
        /// Truncates the table mapped to T through DC.RunSql; the command argument is not used.
        /// </summary>
        public void Clear<T>(IDbCommand command)
        {
            var tableScheme = DC.GetSchema(typeof(T));
            DC.RunSql(string.Format("truncate table {0}", tableScheme.Att_Name));
        }

        public bool Backup(string saveFile)
        {
            throw new NotSupportedException();
        }

        public bool Revert(string backFilePath,string newDataBase="", string s_DataSourcePath = "", string s_DataSourceLogPath = "")
        {
            throw new NotSupportedException();
        }

        public string ConnectionChange(string connectionString, string newDataBaseName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Does nothing: the database is expected to exist already.
        /// </summary>
        public void CreateDataBase(string fileName = null, string logFileName = null)
        {
        }

        public void DropDataBase()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Does nothing for MySQL.
        /// </summary>
        public void ResizeDataBase()
        {
        }

        public string GetColumnTypeSql(DataColumnAttirbute column)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Maps a MySQL type name back to DbType by scanning MySqlDbType values in enum order for
        /// the first whose name from GetDataSourceTypeName matches ignoring case; "int" thus
        /// resolves to whichever of Int32 and UInt32 comes first. An unknown name falls back to the
        /// enum's default value.
        /// </summary>
        public DbType GetDBType(string DBTypeInDB)
        {
            return DataTypeCover.ToDbType( EnumEx.GetValues<MySqlDbType>().FirstOrDefault(c => GetDataSourceTypeName(c).ToLower() == DBTypeInDB.ToLower()));
        }

        public List<Dictionary<string, object>> GetViewColumns(string ViewName)
        {
            throw new NotSupportedException();
        }

        public string[] GetViews()
        {
            throw new NotSupportedException();
        }
    }
}
