/*
 * Implements the SQL Server side of the data context: it reads catalog metadata, brings live
 * tables, views and stored procedures into line with attribute descriptions, builds insert, update
 * and delete commands for entities, and runs database-level jobs such as backup, restore, create,
 * drop and shrink. All queries, statements and logging go through the DC property, so DC must be
 * set before any method runs. CheckTable depends on GetColumns: after each change it re-reads the
 * live columns so the next pass compares against the current state. Server-level work opens its
 * own connection to master. It gets that connection string by rewriting DC's connection string
 * with ConnectionChange.
 */
using BaseLibrary.CDataContext.CSYSSQL;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Data.SqlClient;
using BaseLibrary.ClassLibrary;
using BaseLibrary.CDataContext.CAttribute;
namespace BaseLibrary.CDataContext.CSource
{
    /// <summary>
    /// Keeps no state of its own besides DC. Each method reads what it needs from the attribute
    /// objects or the catalog on each call. A few methods also write normalised values back onto
    /// the attributes they are given.
    /// </summary>
    class SourceBySqlServer: ISource
    {
        /// <summary>
        /// The data context that every query, statement, log line and connection string in this
        /// class goes through. It has to be assigned before any other member is called.
        /// </summary>
        public DataContext DC { get; set; }
        /// <summary>
        /// Returns one entry per column of the table, in column_id order. A blank schema is treated
        /// as dbo. The catalog query can return several rows for one column, so the rows are merged
        /// by column name. The first row is kept, and later rows only fill in a primary key name or
        /// index name it lacked.
        /// </summary>
        public CSYS_TableColumn[] GetColumns(string tableName,string schemaName)
        {
            if (string.IsNullOrWhiteSpace(schemaName))
                schemaName = "dbo";
            List<CSYS_TableColumn> list = new List<CSYS_TableColumn>();
            // The index and extended-property joins repeat a column once per index it belongs to
            // and once per extended property. The merge below keeps the Extended_Property of
            // whichever row came first. DefaultValue strips double parentheses, so a stored
            // definition of ((0)) reads back as 0. Indexes_Name excludes primary key indexes,
            // because the join requires is_primary_key<>1.
            CSYS_TableColumn[] columns = DC.GetList<CSYS_TableColumn>(@"select 
sys.tables.name as tableName,
sys.columns.name as columnName,
sys.types.name as columnDataType,
COLUMNPROPERTY( sys.tables.object_id,sys.columns.name,'PRECISION' ) as columnDataLength,
COLUMNPROPERTY(sys.tables.object_id,sys.columns.name,'Scale') as DecimalDigit,
sys.columns.is_nullable as isNullAble,
sys.columns.is_identity as isIndentity,
sysIndexes_PK.name as PrimaryKeyName,
sysIndexes_IX.name as Indexes_Name,
sys.objects.name as DF_Name,
replace(replace(sys.default_constraints.definition,'((',''),'))','') as DefaultValue,
ex.value as Extended_Property 
from sys.tables 
inner join sys.schemas on sys.schemas.schema_id=sys.tables.schema_id
inner join sys.columns on sys.tables.object_id=sys.columns.object_id 
left join sys.types on sys.columns.user_type_id=sys.types.user_type_id   
left join sys.objects on sys.columns.default_object_id=sys.objects.object_id
left join sys.indexes as sysIndexes_PK on sysIndexes_PK.object_id=sys.tables.object_id and sysIndexes_PK.index_id in (select pk_columns.index_id from sys.index_columns as pk_columns where pk_columns.object_id=sys.tables.object_id and pk_columns.column_id=sys.columns.column_id) and sysIndexes_PK.is_primary_key=1
left join sys.index_columns as index_columns on index_columns.object_id=sys.tables.object_id and index_columns.column_id=sys.columns.column_id
left join sys.indexes as sysIndexes_IX on sysIndexes_IX.object_id=sys.tables.object_id and sysIndexes_IX.index_id=index_columns.index_id and sysIndexes_IX.is_primary_key<>1
left join sys.default_constraints on sys.default_constraints.parent_object_id=sys.tables.object_id and sys.default_constraints.parent_column_id=sys.columns.column_id
left join sys.extended_properties as ex on ex.major_id = sys.columns.object_id and ex.minor_id = sys.columns.column_id
where sys.tables.name={0} and sys.schemas.name={1} order by sys.columns.column_id", tableName, schemaName).ToArray();

            // Rows arrive ordered by column_id, so the merged list keeps table column order.
            foreach(CSYS_TableColumn column in columns)
            {
                // The match on column name is exact and case-sensitive.
                CSYS_TableColumn column_after = list.FirstOrDefault(c => c.ColumnName == column.ColumnName);

                if (column_after == null)
                    list.Add(column);
                else
                {
                    // A column that is both in the primary key and in another index can come back
                    // first on a row with no key name. This copies the key name from a later
                    // duplicate row.
                    if (string.IsNullOrWhiteSpace(column_after.PrimaryKeyName) && !string.IsNullOrWhiteSpace(column.PrimaryKeyName))
                    {
                        column_after.PrimaryKeyName = column.PrimaryKeyName;
                    }

                    // Only the first non-empty index name is kept, so a column in two nonclustered
                    // indexes reports just one of them.
                    if (string.IsNullOrWhiteSpace(column_after.Indexes_Name) && !string.IsNullOrWhiteSpace(column.Indexes_Name))
                    {
                        column_after.Indexes_Name = column.Indexes_Name;
                    }
                }

                // COLUMNPROPERTY reports -1 as the precision of max-length types. The -1 becomes
                // 0, which GetColumnSql also reads as MAX, so a configured length of 0 compares
                // equal. A kept row is the same object that was added to the list, so it is
                // normalised too.
                if (column.ColumnDataLength == -1)
                    column.ColumnDataLength = 0;
            }
            return list.ToArray();
        }
        /// <summary>
        /// Lists every user table in the current database, with its schema name.
        /// </summary>
        public CSYS_Table[] GetTables()
        {
            return DC.GetList<CSYS_Table>("select t1.name as tableName,t2.name as schemaName from sys.tables as t1 inner join sys.schemas as t2 on t2.schema_id=t1.schema_id").ToArray();
        }
        /// <summary>
        /// Lists each table trigger with its parent table name and its SQL text from
        /// sys.sql_modules.
        /// </summary>
        public CSYS_TRIGGER[] GetTrigger()
        {
            return DC.GetList<CSYS_TRIGGER>("select t1.name as triggerName,t2.name as tableName,t3.definition as sql from sys.triggers as t1 inner join sys.tables as t2 on t2.object_id=t1.parent_id inner join sys.sql_modules as t3 on t3.object_id=t1.object_id").ToArray();
        }
        /// <summary>
        /// Reconciles each table that has Att_IsInDataBase with its live definition. It runs in
        /// this order: drop stale keys, defaults and indexes, create the table or add and alter
        /// columns, add the configured keys, indexes and defaults, then sync the column and table
        /// descriptions. isChange is never reset within a table, so after the first change every
        /// later checkpoint re-reads the columns.
        /// </summary>
        public void CheckTable(DataTableattirbute[] tables)
        {
            var tables_Source = tables.Select(c => c.Att_Name).OrderBy(c => c).ToArray();
            GetTables();
            foreach(var table in tables.Where(c=>c.Att_IsInDataBase))
            {
                // A blank schema becomes dbo and is written back onto the attribute, so every
                // statement below names it explicitly.
                if (string.IsNullOrWhiteSpace(table.Schema))
                    table.Schema = "dbo";

                //Get原始超始信息
                CSYS_TableColumn[] columns_After = GetColumns(table.Att_Name, table.Schema);

                //删除古老主键
                bool isChange = false;

                // Drops a primary key constraint unless some configured column matches its name
                // and column name, case-insensitively, and is flagged IsPrimaryKey. A key spanning
                // several columns appears once per column, so the same constraint can be tried
                // more than once. A drop that fails is only logged.
                foreach(CSYS_TableColumn pk_Source in columns_After.Where(c=>c.PrimaryKeyName!=null))
                {
                    try
                    {
                        // ToLower on both sides makes the comparison case-insensitive. If this
                        // check throws, the catch below logs it, and isChange is still set.
                        if (table.ListColumns.Select(c => c as DataColumnAttirbute).Count(c => c.Att_PrimaryKeyName.ToLower() == pk_Source.PrimaryKeyName.ToLower()&&c.Att_DataSourceColumnName.ToLower()==pk_Source.ColumnName.ToLower() && c.IsPrimaryKey) > 0)
                            continue;
                        DC.RunSql($"ALTER TABLE {table.Schema}.{table.Att_Name} DROP CONSTRAINT {pk_Source.PrimaryKeyName}");
                    }
                    catch(Exception e)
                    {
                        DC.WriteLog(e.Message, EAFLog.MsgType.Error, true, true);
                    }
                    // isChange is set when a drop is attempted, even if the drop failed. A matched
                    // key skips this line through the continue.
                    isChange = true;
                }

                // The passes below must see the columns without the dropped keys, so the columns
                // are read again.
                if (isChange)
                    columns_After = GetColumns(table.Att_Name, table.Schema);

                //删除临时默认值对象
                foreach (var column_After in columns_After.Where(c=>!string.IsNullOrWhiteSpace(c.DF_Name)&&c.DF_Name.IndexOf(string.Format("DF_{0}_",table.Att_Name))==0))
                {
                    //通过字段名查找对应配置信息
                    DataColumnAttirbute columnAttributeFromSource = table.ListColumns.Select(c => c as DataColumnAttirbute).Where(c => c.Att_DataSourceColumnName == column_After.ColumnName).FirstOrDefault();
                    // Only defaults named with the DF_<table>_ prefix are handled here, and only
                    // on columns that have a configuration entry. For example, on table Order a
                    // live DF_Order_Status is dropped when the column is configured with
                    // Att_DFName DF_Order_State. The name comparison is case-sensitive.
                    if (columnAttributeFromSource != null && column_After.DF_Name != columnAttributeFromSource.Att_DFName)
                    {
                        try
                        {
                            // The default is dropped whenever it goes by a name the configuration
                            // no longer uses. The default pass further down then adds it again
                            // under the configured name.
                            DC.RunSql($"ALTER TABLE {table.Schema}.{table.Att_Name} DROP CONSTRAINT {column_After.DF_Name}");

                        }
                        catch (Exception e)
                        {
                            DC.WriteLog(e.Message, EAFLog.MsgType.Error, true, true);
                        }
                        isChange = true;
                    }
                }

                // Re-read so the value-based default pass sees only the defaults that are left.
                if (isChange)
                    columns_After = GetColumns(table.Att_Name, table.Schema);

                //删除临时默认值对象
                foreach (var column_After in columns_After.Where(c => c.DefaultValue != null))
                {
                    // Drops any default, whatever its name, unless a configured column of the same
                    // name has Att_DefaultValue_BySqlServer equal to the stripped live text. A
                    // live ((0)) reads as 0, so a configured 0 keeps it, while a configured 1 or
                    // null drops it. Columns with no configuration entry lose their defaults here.
                    if (table.ListColumns.Select(c => c as DataColumnAttirbute).Count(c => c.Att_DataSourceColumnName == column_After.ColumnName && c.Att_DefaultValue_BySqlServer == column_After.DefaultValue) <= 0)
                    {
                        try
                        {
                            // The constraint name comes from DF_Name, the default object read for
                            // that column.
                            DC.RunSql($"ALTER TABLE {table.Schema}.{table.Att_Name} DROP CONSTRAINT {column_After.DF_Name}");
                        }
                        catch (Exception e)
                        {
                            DC.WriteLog(e.Message, EAFLog.MsgType.Error, true, true);
                        }
                        isChange = true;
                    }
                }

                // Re-read before the index passes so dropped defaults are gone from the rows.
                if (isChange)
                    columns_After = GetColumns(table.Att_Name, table.Schema);

                //删除临时索引对象
                foreach (var column_After in columns_After.Where(c=>!string.IsNullOrWhiteSpace(c.Indexes_Name)&&c.Indexes_Name.IndexOf(string.Format("IX_{0}_", table.Att_Name))==0))
                {
                    //通过字段名查找对应配置信息
                    DataColumnAttirbute columnAttributeFromSource = table.ListColumns.Select(c => c as DataColumnAttirbute).Where(c => c.Att_DataSourceColumnName == column_After.ColumnName).FirstOrDefault();
                    // This is the index counterpart of the DF_ pass. Indexes named IX_<table>_ on
                    // configured columns are dropped when Att_IndexesName differs from the live
                    // name.
                    if (columnAttributeFromSource != null && column_After.Indexes_Name != columnAttributeFromSource.Att_IndexesName)
                    {
                        try
                        {
                            // SQL Server's DROP INDEX needs the table, written as index ON
                            // schema.table.
                            DC.RunSql($"DROP INDEX {column_After.Indexes_Name} ON {table.Schema}.{table.Att_Name}");
                        }
                        catch (Exception e)
                        {
                            DC.WriteLog(e.Message, EAFLog.MsgType.Error, true, true);
                        }
                        isChange = true;
                    }
                }

                // Re-read so the general index pass does not try to drop indexes that are already
                // gone.
                if (isChange)
                    columns_After = GetColumns(table.Att_Name, table.Schema);

                foreach (var ix_Source in columns_After.Where(c => c.Indexes_Name != null))
                {
                    // Drops every non-key index unless a configured column has the same index name
                    // and column name and sets Att_ISIndexes. This also removes indexes on columns
                    // that are missing from the configuration.
                    if (table.ListColumns.Select(c => c as DataColumnAttirbute).Count(c => c.Att_IndexesName == ix_Source.Indexes_Name && c.Att_DataSourceColumnName == ix_Source.ColumnName && c.Att_ISIndexes) <= 0)
                    {
                        try
                        {
                            DC.RunSql($"DROP INDEX {ix_Source.Indexes_Name} ON {table.Schema}.{table.Att_Name}");
                        }
                        catch (Exception e)
                        {
                            DC.WriteLog(e.Message, EAFLog.MsgType.Error, true, true);
                        }
                        isChange = true;
                    }
                }
   
                // An empty result here means the table does not exist, which the branch below
                // checks.
                if (isChange)
                    columns_After = GetColumns(table.Att_Name, table.Schema);

                //如果原表不存在，创建新表
                if (columns_After == null||columns_After.Length==0)
                {
                    // Builds the table from every in-database column using GetColumnSql's
                    // defaults, so each column carries its IDENTITY clause and NULL or NOT NULL.
                    // No key is created here. columns_After stays empty, so the key, index and
                    // default passes further down add every configured one.
                    DC.RunSql($"create table {table.Schema}.{table.Att_Name} ({string.Join(",",table.ListColumns.Where(c=>c.Att_IsInDataBase).Select(c=>this.GetColumnSql(c as DataColumnAttirbute)).ToArray())})");
                    // A new instance of the entity type is created by reflection, and the rows its
                    // OnCreated returns are saved into the new table.
                    CEntity entity=Assembly.GetAssembly(table.Type).CreateInstance(table.Type.FullName) as CEntity;

                    DC.Save(entity.OnCreated().ToList());
                }
                else
                {
                    //删除已经不存在的字段
                    foreach(DataColumnAttirbute column in table.ListColumns.Where(c=>c.Att_IsInDataBase))
                    {
                        // Live and configured column names are compared case-insensitively.
                        CSYS_TableColumn column_After = columns_After.FirstOrDefault(c => c.ColumnName.ToUpper() == column.Att_DataSourceColumnName.ToUpper());
                        if (column_After == null)
                        {
                            // c is the same attribute object as column.
                            DataColumnAttirbute c=column as DataColumnAttirbute;
                            //判断是否可以为空
                            if (c.Att_AlowNULL)
                                DC.RunSql($"ALTER table {table.Schema}.{table.Att_Name} ADD {GetColumnSql(c, true, true)}");
                            else
                            {
                                // A new NOT NULL column cannot be added to a table that already
                                // has rows. It is added without a NULL tag, then every row is set
                                // to the value a fresh entity instance holds for that property.
                                // Then the column is altered to NOT NULL, without IDENTITY, since
                                // ALTER COLUMN cannot add it.
                                DC.RunSql($"ALTER table {table.Schema}.{table.Att_Name} ADD {GetColumnSql(c, true, false)}");
                                //获取创建对象的默认值
                                object value = (Assembly.GetAssembly(table.Type).CreateInstance(table.Type.FullName) as CEntity).GetValue(c.Att_Column);
                                // RunSql fills {0} with value, so the UPDATE passes it through a
                                // placeholder rather than as literal SQL text.
                                DC.RunSql("Update " + table.Schema + "." + table.Att_Name + " set " + c.Att_DataSourceColumnName + "={0}", value);
                                DC.RunSql($"ALTER table {table.Schema}.{table.Att_Name} ALTER column {GetColumnSql(c, false, true)}");
                            }
                            
                            // Setting isChange makes the columns be read again at the end of this
                            // iteration.
                            isChange = true;
                        }
                        //如果列类型不一致
                        else if (column_After.ColumnDataType.ToLower() != column.Att_DataType_SqlServer.GetName().ToLower() 
                            || (column.Att_DataLength>0&&column_After.ColumnDataLength!=column.Att_DataLength)
                            || (column.Att_DataType_SqlServer == SqlDbType.VarBinary && column_After.ColumnDataLength != column.Att_DataLength)
                            || column_After.IsIndentity!=column.IsIdentity
                            || (column_After.IsNullAble!=column.Att_AlowNULL&&!column.IsIdentity)
                            )
                        {
                            //首先删除默认值
                            if (!string.IsNullOrWhiteSpace(column_After.DF_Name))
                                DC.RunSql($"ALTER TABLE {table.Schema}.{table.Att_Name} DROP CONSTRAINT {column_After.DF_Name}");

                            // The column is altered when one of these differs: the type name, a
                            // positive configured length (for VarBinary any length difference),
                            // identity, or nullability on a non-identity column. ALTER COLUMN
                            // fails while a default or index depends on the column, so both are
                            // dropped first. The passes below add back the configured ones.
                            if (!string.IsNullOrWhiteSpace(column_After.Indexes_Name))
                                DC.RunSql($"DROP INDEX {column_After.Indexes_Name} ON {table.Schema}.{table.Att_Name}");

                            // For example, a live nvarchar(max) reads back with length 0, so a
                            // configured length of 0 matches it. A configured length of 50
                            // triggers this alter.
                            DataColumnAttirbute c = column;
                            //如果原来的列是可以为空的，现在不可以为空了，那么就填充成默认值
                            if(column_After.IsNullAble && !c.Att_AlowNULL)
                            {
                                //获取创建对象的默认值
                                object value = (Assembly.GetAssembly(table.Type).CreateInstance(table.Type.FullName) as CEntity).GetValue(c.Att_Column);
                                // This runs when a nullable column becomes NOT NULL. Existing
                                // nulls are filled with a fresh entity's value for the property
                                // first, because otherwise the ALTER would fail on those rows.
                                DC.RunSql("Update " + table.Schema + "." + table.Att_Name + " set " + c.Att_DataSourceColumnName + "={0} where "+c.Att_DataSourceColumnName+" is null", value);
                            }

                            //修改类型
                            DC.RunSql($"ALTER table {table.Schema}.{table.Att_Name} ALTER column {GetColumnSql(c, false, true)}");
                            
                            // A changed column makes the table be read again before the next
                            // column is compared.
                            isChange = true;
                        }
                        // The re-read inside the column loop means later columns are compared
                        // against the table after this one changed.
                        if (isChange)
                            columns_After = GetColumns(table.Att_Name, table.Schema);
                    }
                }


                // This re-read gives the key, index and default passes the table as the add and
                // alter steps left it.
                if (isChange)
                    columns_After = GetColumns(table.Att_Name, table.Schema);

                //主键处理
                foreach (DataColumnAttirbute column in table.ListColumns.Where(c=>(c as DataColumnAttirbute).IsPrimaryKey&&c.Att_IsInDataBase))
                {
                    // A key is added only when no live row carries the configured constraint name.
                    // Each configured key column issues its own single-column ADD CONSTRAINT. A
                    // table can hold only one primary key, so further attempts fail and are
                    // logged.
                    if (columns_After.Count(c => c.PrimaryKeyName == (column as DataColumnAttirbute).Att_PrimaryKeyName) <= 0)
                    {
                        try
                        {
                            DC.RunSql($"ALTER TABLE {table.Schema}.{table.Att_Name}  ADD CONSTRAINT {(column as DataColumnAttirbute).Att_PrimaryKeyName} PRIMARY KEY ({(column as DataColumnAttirbute).Att_DataSourceColumnName})");
                        }
                        catch (Exception e)
                        {
                            DC.WriteLog(e.Message, EAFLog.MsgType.Error, true, true);
                        }
                    }
                }


                //索引处理
                foreach (DataColumnAttirbute column in table.ListColumns.Where(c => (c as DataColumnAttirbute).Att_ISIndexes && c.Att_IsInDataBase))
                {
                    // A nonclustered single-column index is created for each configured index name
                    // that no live row reports.
                    if (columns_After.Count(c => c.Indexes_Name == (column as DataColumnAttirbute).Att_IndexesName) <= 0)
                    {
                        try
                        {
                            DC.RunSql($"CREATE NONCLUSTERED INDEX {(column as DataColumnAttirbute).Att_IndexesName} ON {table.Schema}.{table.Att_Name}({(column as DataColumnAttirbute).Att_DataSourceColumnName})");
                        }
                        catch (Exception e)
                        {
                            DC.WriteLog(e.Message, EAFLog.MsgType.Error, true, true);
                        }
                    }
                }


                //增加新的默认值定义
                foreach (DataColumnAttirbute column in table.ListColumns.Where(c => (c as DataColumnAttirbute).Att_DefaultValue_BySqlServer!=null && c.Att_IsInDataBase))
                {
                    // A default is added when no live row for that column holds the same stripped
                    // default text, compared exactly. The constraint takes the configured
                    // Att_DFName.
                    if (columns_After.Count(c=>c.ColumnName==column.Att_DataSourceColumnName&&c.DefaultValue==(column as DataColumnAttirbute).Att_DefaultValue_BySqlServer)==0)
                    {
                        try
                        {
                            DC.RunSql($"ALTER TABLE {table.Schema}.{table.Att_Name} ADD CONSTRAINT {(column as DataColumnAttirbute).Att_DFName} DEFAULT {(column as DataColumnAttirbute).Att_DefaultValue_BySqlServer} FOR {(column as DataColumnAttirbute).Att_DataSourceColumnName}");
                        }
                        catch (Exception e)
                        {
                            DC.WriteLog(e.Message, EAFLog.MsgType.Error, true, true);
                        }
                    }
                }

                // The key, index and default additions above do not set isChange, so this re-read
                // always runs. The descriptions are then compared against the current table.
                columns_After = GetColumns(table.Att_Name, table.Schema);


                //列备注信息
                foreach(DataColumnAttirbute column in table.ListColumns.Where(c=>c.Att_IsInDataBase))
                {
                    // Only columns with a non-blank description are synced. Clearing a description
                    // in the configuration leaves the live property in place.
                    if(!string.IsNullOrWhiteSpace(column.Extended_Property))
                    {
                        // The lookup here is case-insensitive, unlike the merge in GetColumns.
                        var column_after = columns_After.FirstOrDefault(c => c.ColumnName.ToLower() == column.Att_DataSourceColumnName.ToLower());

                        if(column_after==null||column_after.Extended_Property!= column.Extended_Property)
                        {
                            // A column with no live description gets sp_addextendedproperty. One
                            // whose description differs gets sp_updateextendedproperty, because
                            // adding a property that already exists fails.
                            if(column_after==null || string.IsNullOrWhiteSpace(column_after.Extended_Property))
                            {//插入注释
                                try
                                {
                                    // The doubled braces in the interpolated verbatim string
                                    // produce literal {0} to {3}, which RunSql fills with the
                                    // description, schema, table and column.
                                    DC.RunSql($@"sp_addextendedproperty @name = N'MS_Description', @value = {{0}}
, @level0type = 'SCHEMA', @level0name = {{1}}
, @level1type = 'TABLE', @level1name = {{2}}
, @level2type = 'COLUMN', @level2name = {{3}}", column.Extended_Property, table.Schema, table.Att_Name, column.Att_DataSourceColumnName);
                                }
                                catch (Exception e)
                                {
                                    DC.WriteLog(e.Message, EAFLog.MsgType.Error, true, true);
                                }
                            }
                            else
                            {//替换注释
                                try
                                {
                                    // This takes the same four arguments as the insert above, but
                                    // replaces an existing MS_Description value.
                                    DC.RunSql($@"sp_updateextendedproperty @name = N'MS_Description', @value = {{0}}
, @level0type = 'SCHEMA', @level0name = {{1}}
, @level1type = 'TABLE', @level1name = {{2}}
, @level2type = 'COLUMN', @level2name = {{3}}", column.Extended_Property, table.Schema, table.Att_Name, column.Att_DataSourceColumnName);
                                }
                                catch (Exception e)
                                {
                                    DC.WriteLog(e.Message, EAFLog.MsgType.Error, true, true);
                                }
                            }
                        }
                    }
                }

                //表备注信息
                var extended_Property =DC.GetList<string>($@"select sysExtendedProperties.value from SYS.tables as systables
inner join  sys.extended_properties as sysExtendedProperties on sysExtendedProperties.major_id=systables.object_id and sysExtendedProperties.minor_id=0  where systables.name={{0}}", table.Att_Name).FirstOrDefault();
                // The table-level description is looked up by table name alone, with minor_id 0
                // marking a table-level property. When the configuration has one, it is added if
                // absent and updated only if the text differs.
                if (!string.IsNullOrWhiteSpace(table.Extended_Property))
                {
                    if (string.IsNullOrWhiteSpace(extended_Property))
                    {
                        try
                        {
// With level2type and level2name set to NULL, the property is attached to the table itself rather
// than to a column.
DC.RunSql($@"sp_addextendedproperty @name = N'MS_Description', @value = {{0}}
                            , @level0type = 'SCHEMA', @level0name = {{1}}
                            , @level1type = 'TABLE', @level1name = {{2}}
                            , @level2type = NULL, @level2name = NULL",table.Extended_Property,table.Schema,table.Att_Name);
                        }
                        catch (Exception e)
                        {
                            DC.WriteLog(e.Message, EAFLog.MsgType.Error, true, true);
                        }
                    }
                    else if(table.Extended_Property!= extended_Property)
                    {
                        try
                        {
// The update uses the same arguments as the add above, for a table whose description text differs.
DC.RunSql($@"sp_updateextendedproperty @name = N'MS_Description', @value = {{0}}
                            , @level0type = 'SCHEMA', @level0name = {{1}}
                            , @level1type = 'TABLE', @level1name = {{2}}
                            , @level2type = NULL, @level2name = NULL", table.Extended_Property, table.Schema, table.Att_Name);
                        }
                        catch (Exception e)
                        {
                            DC.WriteLog(e.Message, EAFLog.MsgType.Error, true, true);
                        }

                    }
                }
            }
        }
        /// <summary>
        /// Compares each view's stored text with the statement built as Create View &lt;name&gt; as
        /// &lt;select&gt;, and creates or drops and recreates the view to match. Views without SQL
        /// Server select text are skipped, and views in the database that are not in the list are
        /// left alone.
        /// </summary>
        public void CheckView(DataViewAttribute[] views)
        {
            foreach(DataViewAttribute view in views.Where(c=>!string.IsNullOrWhiteSpace(c.Select_sqlServer)))
            {
                // sys.all_sql_modules keeps the text of the create statement. A view created here
                // therefore reads back equal to sql_before, and the view is not rebuilt on the
                // next run.
                string sql=DC.GetList<string>($@"select definition from sys.views as t_view inner join sys.all_sql_modules as t_sql on t_sql.object_id=t_view.object_id where name={{0}}",view.Att_Name).FirstOrDefault();

                string sql_before = $"Create View {view.Att_Name} as {view.Select_sqlServer}";
                // No definition means the view does not exist yet.
                if (string.IsNullOrWhiteSpace(sql))
                {
                    DC.RunSql(sql_before);
                }
                //如果以前存在，判断是否相同
                else if (sql_before != sql)
                {
                    //删除视图
                    DC.RunSql($"drop view {view.Att_Name}");
                    // Any textual difference, including whitespace or letter case, leads to a drop
                    // and a fresh create.
                    DC.RunSql(sql_before);
                    
                }         
            }
        }
        /// <summary>
        /// For each module it builds the create statement from the parameter list and body and
        /// compares it with the stored definition. When the two differ, it drops and recreates the
        /// procedure. A failure is logged, and the next module is still processed.
        /// </summary>
        public void CheckModule(SqlModuleAttribute[] modules)
        {
            foreach(var module in modules)
            {
                //检查存储过程是否存在,如果存在，获取创建的sql语句
                string sql = DC.GetList<string>($"select definition from sys.objects inner join sys.sql_modules on sys.sql_modules.object_id=sys.objects.object_id where name={{0}}",module.Att_Name).FirstOrDefault();

                //获取存储过程的创建语句
                List<string> param = new List<string>();
                // Each parameter name gets an @ prefix if it lacks one, written back onto the
                // parameter attribute. Its declaration reuses GetColumnNameAndType through a
                // temporary column attribute. For example, an output parameter named Id becomes
                // @Id followed by its type and OUTPUT.
                foreach(var module_param in module.List_Param)
                {
                    //对齐规则
                    if (!module_param.Att_Name.StartsWith("@"))
                        module_param.Att_Name = "@" + module_param.Att_Name;


                    param.Add(GetColumnNameAndType(new DataColumnAttirbute() { Att_Column = module_param.Att_Name, Att_DataSourceColumnName = module_param.Att_Name, Att_DataLength = module_param.Att_DataLength, Att_DataType = module_param.Att_DataType, Att_DataType_SqlServer = module_param.Att_DataType_SqlServer })
                        + (module_param.Att_Direction == ParameterDirection.Output || module_param.Att_Direction == ParameterDirection.InputOutput ? " OUTPUT" : ""));
                }
                // Parameters are joined with a spaced comma, so the stored text must match this
                // exact layout for the procedure to count as unchanged.
                string sql_now = string.Format("Create Procedure {0} {1} as {2}", module.Att_Name, string.Join(" , ", param.ToArray()), module.Module_SqlInSqlServer);
      
                //开始对比
                if (sql_now != sql)
                {
                    try
                    {
                        // A drop is attempted only when a definition already exists. A missing
                        // procedure is simply created.
                        if(!string.IsNullOrWhiteSpace(sql))
                            DC.RunSql(string.Format("DROP PROCEDURE {0}", module.Att_Name));

                        DC.RunSql(sql_now);
                    }
                    catch (Exception e)
                    {
                        DC.WriteLog(e.Message, EAFLog.MsgType.Error, true, true);
                    }
                }
            }
        }

        /// <summary>
        /// Renders a column or parameter as its name followed by the name GetName gives for its
        /// type. Character and VarBinary types get a length suffix, with 0 or int.MaxValue rendered
        /// as MAX. A length of 50 gives (50). Decimal precision, identity and nullability are not
        /// rendered here.
        /// </summary>
        public string GetColumnNameAndType(DataColumnAttirbute column)
        {
            string sql =column.Att_DataSourceColumnName+" "+ column.Att_DataType_SqlServer.GetName();
            switch (column.Att_DataType_SqlServer)
            {
                case SqlDbType.Char:
                case SqlDbType.NChar:
                case SqlDbType.NVarChar:
                case SqlDbType.VarBinary:
                case SqlDbType.VarChar:
                    // Both 0 and int.MaxValue mean unbounded here, matching GetColumns, which
                    // turns the catalog's -1 into 0.
                    if (column.Att_DataLength == 0 || column.Att_DataLength == int.MaxValue)
                    {
                        sql += "(MAX)";
                    }
                    else
                    {
                        sql += $"({column.Att_DataLength})";
                    }
                    break;
            }
            return sql;
        }
        /// <summary>
        /// Builds a column definition for CREATE TABLE, ADD or ALTER COLUMN. isAdd controls the
        /// IDENTITY clause, which only CREATE and ADD accept. IncludeNullTag controls the NULL or
        /// NOT NULL suffix. The method writes back onto the attribute: a Decimal length out of
        /// range and identity nullability are both normalised.
        /// </summary>
        public string GetColumnSql(DataColumnAttirbute column,bool isAdd=true,bool IncludeNullTag=true)
        {
            string sql = column.Att_DataSourceColumnName + " " + column.Att_DataType_SqlServer.GetName();
            switch (column.Att_DataType_SqlServer)
            {
                case SqlDbType.Char:
                case SqlDbType.NChar:
                case SqlDbType.NVarChar:
                case SqlDbType.VarBinary:
                case SqlDbType.VarChar:
                    if (column.Att_DataLength == 0 || column.Att_DataLength == int.MaxValue)
                    {
                        sql += "(MAX)" ;
                    }
                    else
                    {
                        sql +=$"({column.Att_DataLength})";
                    }
                    break;
                case SqlDbType.Decimal:
                    // 38 is SQL Server's largest decimal precision. A length of 0 with two decimal
                    // digits therefore renders as (18,2), and 18 is stored back into
                    // Att_DataLength.
                    if (column.Att_DataLength < 1 || column.Att_DataLength > 38)
                        column.Att_DataLength = 18;
                    sql += $"({column.Att_DataLength},{column.Att_DecimalDigit})";
                    break;
            }
            if (column.IsIdentity&& isAdd)
            {
                // The seed and step come straight from the attribute. A seed of 1 and step of 1
                // render as IDENTITY(1,1).
                sql += $" IDENTITY({column.Att_AutoIncrementSeed},{ column.Att_AutoIncrementStep}) ";
            }

            // An identity column is always written as NOT NULL. The flag stays false on the
            // attribute afterwards, which later affects GetParameter's nullability.
            if (column.IsIdentity)
                column.Att_AlowNULL = false;

            if (IncludeNullTag)
                sql += column.Att_AlowNULL ? " NULL " : " NOT NULL " ;

            return sql;
        }

        /// <summary>
        /// 获取主键创建语句
        /// </summary>
        public string GetPrimaryKeySql(DataTableattirbute table)
        {
            // Returns the clause for the first primary key column only, as a clustered ascending
            // key on the PRIMARY filegroup. It returns an empty string when no column is a primary
            // key.
            foreach(DataColumnAttirbute pk in table.ListColumns.Where(c => (c as DataColumnAttirbute).IsPrimaryKey))
            {
                return $"CONSTRAINT {pk.Att_PrimaryKeyName} Primary key clustered({pk.Att_DataSourceColumnName} asc) WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]";
            }
            return "";
        }
        /// <summary>
        /// Builds a typed parameter for one column value. A null string bound for a NOT NULL column
        /// becomes an empty string. Any other null becomes DBNull.
        /// </summary>
        public IDbDataParameter GetParameter(string parameterName,object value,DataColumnAttirbute column)
        {
            if(value==null&&!column.Att_AlowNULL && column.Att_DataType == DbType.String)
            {
                value = "";
            }

            // The SqlDbType passed to the constructor also sets DbType, which the date check below
            // reads.
            SqlParameter parameter = new SqlParameter(parameterName, column.Att_DataType_SqlServer)
            {
                Value = value,
                IsNullable=column.Att_AlowNULL,
                
            };

            if( value ==null)
            {
                // DBNull.Value is what sends SQL NULL. A C# null alone would leave the parameter
                // without a value.
                parameter.SqlValue = DBNull.Value;
            }
            else if (parameter.DbType== DbType.Date || parameter.DbType == DbType.DateTime||parameter.DbType==DbType.DateTime2)
            {
                // DateTime.MinValue, the value of an unset DateTime, is below the range of the SQL
                // Server datetime type, so it is replaced with the current local time. A value
                // that is not a DateTime fails the as-cast and is left unchanged.
                if ((parameter.Value as DateTime?) == DateTime.MinValue)
                    parameter.Value= DateTime.Now;
            }
            return parameter;
        }
        public IDbDataParameter GetParameter(int index, object value, DataColumnAttirbute column)
        {
            if (value == null && !column.Att_AlowNULL && column.Att_DataType == DbType.String)
            {
                value = "";
            }

            SqlParameter parameter = new SqlParameter($"@value{index}", column.Att_DataType_SqlServer)
            {
                SourceColumn = column.Att_DataSourceColumnName,
                Value = value,
                IsNullable=column.Att_AlowNULL,
                
            };

            if( value ==null)
            {
                parameter.SqlValue = DBNull.Value;
            }
            else if (parameter.DbType== DbType.Date || parameter.DbType == DbType.DateTime||parameter.DbType==DbType.DateTime2)
            {
                if ((parameter.Value as DateTime?) == DateTime.MinValue)
                    parameter.Value= DateTime.Now;
            }
            return parameter;
        }

        /// <summary>
        /// 添加对象
        /// </summary>
        public void Insert<T>(T _entity,IDbCommand command)
        {
            // The entity must be a CEntity. Parameters are cleared first because the command
            // object is reused across calls.
            CEntity entity = _entity as CEntity;

            command.Parameters.Clear();
            DataTableattirbute tableScheme = entity.GetSchema() as DataTableattirbute;
            
            List<string> list = new List<string>();

            List<string> list_column = new List<string>();

            // Parameter names use the column's position in ListColumns, so they can skip numbers.
            // Take columns Id (identity), Name and Age: the insert becomes insert into T(Name ,
            // Age) values(@value1 , @value2).
            for(int i = 0; i < tableScheme.ListColumns.Count(); i++)
            {
                //只允许表中存在的字段可以插入
                if (tableScheme.ListColumns[i].Att_IsInDataBase&&!(tableScheme.ListColumns[i]as DataColumnAttirbute).IsIdentity)
                {
                    list_column.Add(tableScheme.ListColumns[i].Att_DataSourceColumnName);
                    list.Add($"@value{i}");
                    command.Parameters.Add(GetParameter($"@value{i}", entity.GetValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));
                }
            }

            // The table name is used without a schema, so it resolves against the connection's
            // default schema.
            command.CommandText = string.Format("insert into {0}({1}) values({2})",tableScheme.Att_Name, string.Join(" , ", list_column.ToArray()), string.Join(" , ", list.ToArray()));
            DataColumnAttirbute identity = tableScheme.ListColumns.Select(c=>c as DataColumnAttirbute).FirstOrDefault(c=>c.IsIdentity);
            if(identity != null)
            {
                // Runs in the same batch, so SCOPE_IDENTITY() returns the value generated by this
                // insert, not one a trigger generated. That value is copied back onto the entity's
                // identity property.
                command.CommandText = command.CommandText + " select @__identity=SCOPE_IDENTITY()";
                // Setting DbType after the constructor replaces the BigInt type with the identity
                // column's own DbType.
                command.Parameters.Add(new SqlParameter("@__identity",SqlDbType.BigInt) { Direction = ParameterDirection.Output ,DbType=identity.Att_DataType});
            }
            try
            {
                // Each statement is passed to WriteLog at INFO level with DC.IsDebug as a flag.
                DC.WriteLog(command.CommandText, EAFLog.MsgType.INFO, DC.IsDebug, false);
                command.ExecuteNonQuery();
                if (identity != null)
                {
                    // The output parameter holds the generated key once ExecuteNonQuery returns.
                    object value = (command.Parameters["@__identity"] as IDbDataParameter).Value;
                    entity.SetValue(identity.Att_Column, value);
                }
                // Only a successful execute marks the entity unchanged. On failure the error is
                // logged and rethrown, and the status stays as it was.
                entity.SetStatu(EEntityStatus.None);
            }
            catch (Exception ex)
            {
                DC.WriteLog(command.CommandText,ex.Message,EAFLog.MsgType.Error,true,false);
                // The error is logged with the statement text and then rethrown, so the caller's
                // transaction handling sees it.
                throw;
            }
        }

        /// <summary>
        /// 修改对象
        /// </summary>
        public void Update<T>(T _entity,IDbCommand command)
        {
            // Chooses the WHERE strategy by table shape: the identity column, every in-database
            // column when there is neither an identity nor a key, or the primary key. The SET side
            // reads GetValue and the WHERE side reads GetDefaultValue. Only columns named by
            // GetChangeColumns go into SET.
            CEntity entity = _entity as CEntity;

            command.Parameters.Clear();
            //数据库的描述
            DataTableViewBaseAttribute tableScheme =entity.GetSchema();

            DataColumnAttirbute identity=tableScheme.ListColumns.Select(c=>c as DataColumnAttirbute).FirstOrDefault(c => c.IsIdentity);
            DataColumnAttirbute pk = tableScheme.ListColumns.Select(c => c as DataColumnAttirbute).FirstOrDefault(c => c.IsPrimaryKey);
            List<string> list = new List<string>();
            List<string> list_Where = new List<string>();
            string[] changeColumns = entity.GetChangeColumns();
            // With no changed columns, nothing runs and the entity status is left unchanged.
            if (changeColumns.Count() == 0) return;

            if (identity != null)
            {
                for (int i = 0; i < tableScheme.ListColumns.Count(); i++)
                {
                    // The identity column is never put in SET. For example, with Id at index 0 and
                    // Name at index 1 changed, the statement is update T set Name=@value1 where
                    // Id=@oldValue.
                    if (tableScheme.ListColumns[i].Att_IsInDataBase&&tableScheme.ListColumns[i] as DataColumnAttirbute!=identity && changeColumns.Count(c => c == tableScheme.ListColumns[i].Att_Column) != 0)
                    {
                        list.Add($"{tableScheme.ListColumns[i].Att_DataSourceColumnName}=@value{i}");
                        command.Parameters.Add(GetParameter($"@value{i}", entity.GetValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));

                    }
                }
                list_Where.Add($"{identity.Att_DataSourceColumnName}=@oldValue");
                command.Parameters.Add(GetParameter("@oldValue", entity.GetDefaultValue(identity.Att_Column),identity));
            }
            else if (pk == null)
            {
                //没有主键的情况下，记录插入或者覆盖，动作，
                for (int i = 0; i < tableScheme.ListColumns.Count; i++)
                {
                    // This branch handles a table with neither an identity nor a primary key. The
                    // SET side takes the changed columns.
                    if (tableScheme.ListColumns[i].Att_IsInDataBase&&changeColumns.Count(c => c == tableScheme.ListColumns[i].Att_Column) != 0)
                    {
                        list.Add($"{tableScheme.ListColumns[i].Att_DataSourceColumnName}=@value{i}");
                        command.Parameters.Add(GetParameter($"@value{i}", entity.GetValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));

                    }
                }

                // The WHERE side matches every in-database column: a null value gives "is null",
                // anything else gives =@oldValue plus the index. With Name='a' and Note null, the
                // clause is Name=@oldValue0 and Note is null.
                for(int i = 0; i < tableScheme.ListColumns.Count(); i++)
                {
                    if (tableScheme.ListColumns[i].Att_IsInDataBase)
                    {
                        if (entity.GetDefaultValue(tableScheme.ListColumns[i].Att_Column) == null)
                        {
                            list_Where.Add($"{tableScheme.ListColumns[i].Att_DataSourceColumnName} is null");
                        }
                        else
                        {
                            list_Where.Add($"{tableScheme.ListColumns[i].Att_DataSourceColumnName}=@oldValue{i}");
                            command.Parameters.Add(GetParameter($"@oldValue{i}", entity.GetDefaultValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));
                        }
                    }
                }
            }
            else
            {

                // The key column is kept out of SET even if it changed, so a change to the key
                // alone ends with an empty list.
                for (int i = 0; i < tableScheme.ListColumns.Count(); i++)
                {
                    if (tableScheme.ListColumns[i].Att_IsInDataBase&&tableScheme.ListColumns[i] as DataColumnAttirbute != pk && changeColumns.Count(c => c == tableScheme.ListColumns[i].Att_Column) != 0)
                    {
                        list.Add($"{tableScheme.ListColumns[i].Att_DataSourceColumnName}=@value{i}");
                        command.Parameters.Add(GetParameter($"@value{i}", entity.GetValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));

                    }
                }
                list_Where.Add($"{pk.Att_DataSourceColumnName}=@oldValue");
                command.Parameters.Add(GetParameter("@oldValue", entity.GetDefaultValue(pk.Att_Column),pk));
            }

            // Returning here also leaves the entity status unchanged.
            if (list.Count == 0) return;//只有键列变化
            // WHERE conditions are joined with "and", so every one of them must hold for a row to
            // be updated.
            command.CommandText = string.Format("update {0} set {1} where {2}", tableScheme.Att_Name, string.Join(" , ", list.ToArray()), string.Join(" and ",list_Where.ToArray()));
            try
            {
                DC.WriteLog(command.CommandText, EAFLog.MsgType.INFO, DC.IsDebug, false);
                command.ExecuteNonQuery();
                entity.SetStatu();
            }
            catch (Exception ex)
            {
                // As in Insert, a failure is logged with its statement and rethrown, and the
                // status stays as it was.
                DC.WriteLog(command.CommandText, ex.Message, EAFLog.MsgType.Error, true, false);
                throw;
            }
        }

        /// <summary>
        /// 删除对象
        /// </summary>
        public void Delete<T>(T _entity,IDbCommand command)
        {
            // Deletes by the identity column when the table has one. The primary key flag is not
            // consulted here, even though the variable is named pk.
            CEntity entity = _entity as CEntity;
            command.Parameters.Clear();
            //数据库的描述
            DataTableViewBaseAttribute tableScheme = entity.GetSchema();

            string deleteSql = "delete from " + tableScheme.Att_Name + " where ";
            // Without an identity, every in-database column becomes a condition. Each value is
            // GetDefaultValue, falling back to GetValue, and a null value gives "is null". With
            // Name='a' and Note null, the statement is delete from T where Name=@value0 and Note
            // is null.
            DataColumnAttirbute pk = tableScheme.ListColumns.Select(c => c as DataColumnAttirbute).FirstOrDefault(c => c.IsIdentity);
            if (pk == null)
            {
                //如果自增列为空，就用全字段匹配方式
                command.CommandText = deleteSql + string.Join(" and ", tableScheme.ListColumns.Where(c => c.Att_IsInDataBase).Select(c => c.Att_DataSourceColumnName + ((entity.GetDefaultValue(c.Att_Column) ?? entity.GetValue(c.Att_Column)) == null ? " is null" : "=@value" + tableScheme.ListColumns.IndexOf(c).ToString())));

                // A parameter is added for every index in ListColumns so that the @value numbers
                // line up with the positions used in the text above.
                for(int i = 0; i < tableScheme.ListColumns.Count; i++)
                {
                    object value = entity.GetDefaultValue(tableScheme.ListColumns[i].Att_Column);
                    //如果默认值未发生变化，那么直接用映射值用作删除
                    if (value == null)
                    {
                        value = entity.GetValue(tableScheme.ListColumns[i].Att_Column);
                    }
                    // These parameters carry no explicit type, so SqlParameter infers it from the
                    // value. A null is sent as DBNull.
                    command.Parameters.Add(new SqlParameter("@value"+i,value ?? DBNull.Value));
                }
            }
            else
            {
                command.CommandText = deleteSql + string.Format("{0}=@value", pk.Att_DataSourceColumnName);
                object value = entity.GetDefaultValue(pk.Att_Column);
                //如果默认值未发生变化，那么直接用映射值用作删除
                if (value == null)
                {
                    value = entity.GetValue(pk.Att_Column);
                }
                // With an identity column, the single @value parameter holds the identity value,
                // taken as GetDefaultValue or else GetValue.
                command.Parameters.Add(new SqlParameter("@value", value));
            }


            try
            {
                DC.WriteLog(command.CommandText, EAFLog.MsgType.INFO, DC.IsDebug, false);
                command.ExecuteNonQuery();
                // The entity is marked Deleted only after the statement succeeds.
                entity.SetStatu(EEntityStatus.Deleted);
            }
            catch (Exception ex)
            {
                DC.WriteLog(command.CommandText, ex.Message, EAFLog.MsgType.Error, true, false);
                throw;
            }
        }

        /// <summary>
        /// 删除表中所有数据
        /// </summary>
        public void Clear<T>(IDbCommand command)
        {
            // Removes every row of T's table through DC.RunSql. The table name is taken from DC's
            // schema for T, without a schema prefix.
            DataTableViewBaseAttribute tableScheme = DC.GetSchema(typeof(T));

            DC.RunSql($"delete from {tableScheme.Att_Name}");
        }

        /// <summary>
        /// 将库备份成文件
        /// </summary>
        public bool Backup(string saveFile)
        {
            try
            {
                // Backs up the current database to saveFile, with the path passed as the {0}
                // argument. INIT overwrites the backup sets already in the file, and STATS=10
                // reports progress every ten percent. Any error returns false, and nothing is
                // logged here.
                DC.RunSql($"backup database {DC.Conn.Ado.Connection.Database} to disk={{0}} WITH NOFORMAT, INIT, SKIP, NOREWIND, NOUNLOAD,  STATS = 10", saveFile);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// 将库备份文件还原到库中
        /// </summary>
        public bool Revert(string backFilePath,string newDataBase="", string s_DataSourcePath="", string s_DataSourceLogPath="")
        {

            // When either path is missing, both are read from the target database's own ROWS and
            // LOG files, so the restore moves the data onto the files it already uses.
            if(string.IsNullOrWhiteSpace(s_DataSourcePath)|| string.IsNullOrWhiteSpace(s_DataSourceLogPath))
            {
                s_DataSourcePath = DC.GetList<string>(string.Format("select physical_name from  {0}.sys.database_files where type_desc='ROWS'", newDataBase)).FirstOrDefault();
                s_DataSourceLogPath = DC.GetList<string>(string.Format("select physical_name from  {0}.sys.database_files where type_desc='LOG'", newDataBase)).FirstOrDefault();
            }

            // A blank target name falls back to the database of DC's current connection.
            if (string.IsNullOrWhiteSpace(newDataBase))
                newDataBase = DC.Conn.Ado.Connection.Database;


            //创建数据库之前需要在虚拟库中切换数据库
            bool isSuc = true;
            // HEADERONLY lists each backup set in the file with its Position. Every set is
            // restored in turn over the same database with REPLACE.
            var lists = DC.GetList<CSYS_BackFile_Headeronly>("restore  headeronly from  disk={0}", backFilePath).ToArray();
            foreach(var info in lists)
            {
                // FILELISTONLY lists the files of this set. The data file is the first one in the
                // PRIMARY filegroup. The log file is the first one with no filegroup or a
                // different filegroup; log files have no filegroup.
                var files = DC.GetList<CSYS_BackFile_FILELISTONLY>("restore  FILELISTONLY from  disk={0} with file={1}", backFilePath, info.Position).ToArray();
                //获取数据文件的逻辑名称
                var dataFileNameInfo = files.Where(c => c.FileGroupName != null && c.FileGroupName.ToUpper() == "PRIMARY").Select(c => c.LogicalName).FirstOrDefault();
                //获取日志文件的逻辑名称
                var logFileNameInfo = files.Where(c => c.FileGroupName == null || c.FileGroupName.ToUpper() != "PRIMARY").Select(c => c.LogicalName).FirstOrDefault();
                using (SqlConnection conn = new SqlConnection())
                {
                    // The restore runs from master, because a database cannot be restored while
                    // the connection is using it.
                    conn.ConnectionString = this.ConnectionChange(DC.connConfig.ConnectionString, "master");
                    conn.Open();
                    using (SqlCommand command = conn.CreateCommand())
                    {
                        // A timeout of 0 removes the limit, since a restore can take longer than
                        // the default command timeout.
                        command.CommandTimeout = 0;
                        //杀掉所有连接
                        this.KillConnection(newDataBase);
                        
                        try
                        {
                            command.Parameters.AddWithValue("@backFilePath", backFilePath);
                            // With no target paths, the files are restored to the locations
                            // recorded in the backup.
                            if (string.IsNullOrWhiteSpace(s_DataSourcePath))
                            {
                                command.CommandText = string.Format("RESTORE DATABASE {0} FROM  DISK = @backFilePath WITH  FILE = {1},  NOUNLOAD,  REPLACE,  STATS = 10"
                                , newDataBase
                                , info.Position);
                            }
                            else
                            {
                                // The logical names and target paths go in as parameters for the
                                // two MOVE clauses. The database name and file position are
                                // formatted into the text.
                                command.Parameters.AddWithValue("@dataFileName", dataFileNameInfo);
                                command.Parameters.AddWithValue("@dataFilePath", s_DataSourcePath);
                                command.Parameters.AddWithValue("@logFileName", logFileNameInfo);
                                command.Parameters.AddWithValue("@logFilePath", s_DataSourceLogPath);
                                command.CommandText = string.Format("RESTORE DATABASE {0} FROM  DISK = @backFilePath WITH  FILE = {1},  MOVE @dataFileName TO @dataFilePath,  MOVE @logFileName TO @logFilePath,  NOUNLOAD,  REPLACE,  STATS = 10"
                                    , newDataBase
                                    , info.Position);
                            }
                            DC.WriteLog(command.CommandText, EAFLog.MsgType.INFO, DC.IsDebug, false);
                            command.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            DC.WriteLog(command.CommandText, e.Message, EAFLog.MsgType.Error, true, false);
                            // A failed restore marks the result false. The loop still continues to
                            // the next backup set.
                            isSuc = false;
                        }

                        command.Parameters.Clear();
                        // Recovery is switched to simple after every restore attempt, even a
                        // failed one, and any error from that is only logged.
                        command.CommandText = string.Format("alter database {0} set recovery simple with no_wait"
                            , newDataBase);
                        try
                        {
                            DC.WriteLog(command.CommandText, EAFLog.MsgType.INFO, DC.IsDebug, false);
                            command.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            DC.WriteLog(command.CommandText, e.Message, EAFLog.MsgType.Error, true,false);
                        }
                    }
                }
            }
            // The result is true only if every backup set restored without error.
            return isSuc;
        }

        /// <summary>
        /// 切换连接的数据库
        /// </summary>
        public string ConnectionChange(string connectionString, string newDataBaseName)
        {
            // Splits the string on semicolons and rewrites any segment containing Initial Catalog
            // or Database= to point at the new name. If neither is found, Initial Catalog is
            // appended. For example, Server=.;Database=app with master gives
            // Server=.;Database=master. The matching is case-sensitive.
            List<string> list_Param = new List<string>(connectionString.Split(';'));

            bool issuc = false;
            for (int i = 0; i < list_Param.Count(); i++)
            {
                if (list_Param[i].IndexOf("Initial Catalog") >= 0)
                {
                    list_Param[i] = "Initial Catalog=" + newDataBaseName;
                    issuc = true;
                }
                else if (list_Param[i].IndexOf("Database=") >= 0)
                {
                    list_Param[i] = "Database=" + newDataBaseName;
                    issuc = true;
                }
            }
            if (!issuc)
            {
                list_Param.Add("Initial Catalog=" + newDataBaseName);
            }
            return string.Join(";", list_Param);
        }

        /// <summary>
        /// Creates, from master, a database named after DC's current connection database. The data
        /// file starts at 3 MB and grows by 1 MB; the log file starts at 1 MB and grows by 10%.
        /// Single quotes in the paths are doubled to fit the N'' literals. Errors are logged and
        /// not rethrown.
        /// </summary>
        public void CreateDataBase(string fileName, string logFileName)
        {
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = this.ConnectionChange(DC.connConfig.ConnectionString, "master");
                conn.Open();
                using (SqlCommand command = conn.CreateCommand())
                {
                    command.CommandText = string.Format(@"CREATE DATABASE {0} ON  PRIMARY (Name=N'{0}',FileName=N'{1}',size=3072KB,FILEGROWTH = 1024KB )
                                                                log on (Name=N'{0}_log',FileName=N'{2}',size=1024KB,FILEGROWTH = 10%)"
                                                                , DC.Conn.Ado.Connection.Database
                                                                , fileName?.Replace("'", "''")
                                                                , logFileName?.Replace("'", "''"));
                    try
                    {
                        DC.WriteLog(command.CommandText, EAFLog.MsgType.INFO, DC.IsDebug, false);
                        command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        DC.WriteLog(command.CommandText, e.Message, EAFLog.MsgType.Error, true, false);
                    }
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Kills every session attached to the given database, by default the current one, working
        /// from master. The session ids are read in full before any kill, because the reader must
        /// be closed before the command can run again. A failed kill is logged, and the rest go on.
        /// </summary>
        public void KillConnection(string database = null)
        {
            // A null argument means the database of DC's current connection.
            database = database ?? DC.Conn.Ado.Connection.Database;
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = this.ConnectionChange(DC.connConfig.ConnectionString, "master");
                conn.Open();
                using (SqlCommand command = conn.CreateCommand())
                {
                    // sys.sysprocesses is matched by database name. This command's own session is
                    // in master, so it is not listed unless the target is master.
                    command.CommandText = string.Format("select cast(spid as int) from sys.sysprocesses where DB_NAME(dbid)='{0}'", database);
                    List<int> process = new List<int>();
                    DC.WriteLog(command.CommandText, EAFLog.MsgType.INFO, DC.IsDebug, false);
                    try
                    {
                        using (var reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                process.Add(DataConver.ToInt(reader[0],0));
                            }
                        }

                        // Each kill reuses the same command object. That works only because the
                        // reader above was disposed before the first kill.
                        foreach (int pr in process)
                        {
                            try
                            {
                                command.CommandText = string.Format("kill {0}", pr);
                                DC.WriteLog(command.CommandText, EAFLog.MsgType.INFO, DC.IsDebug, false);
                                command.ExecuteNonQuery();
                            }
                            catch (Exception e)
                            {
                                DC.WriteLog(command.CommandText, e.Message, EAFLog.MsgType.Error, true, false);

                            }
                        }
                    }
                    catch (Exception e)
                    {
                        DC.WriteLog(command.CommandText, e.Message, EAFLog.MsgType.Error, true, false);
                    }

                }
            }
        }

        /// <summary>
        /// 删除数据库
        /// </summary>
        public void DropDataBase()
        {
            // Sessions on the database are killed first so the drop is not blocked. The drop then
            // runs from master.
            this.KillConnection();
            string database = DC.Conn.Ado.Connection.Database;
            using (SqlConnection conn = new SqlConnection())
            {
                conn.ConnectionString = this.ConnectionChange(DC.connConfig.ConnectionString, "master");
                conn.Open();

                using (SqlCommand command = conn.CreateCommand())
                {
                    try
                    {
                        // The backup history is removed from msdb before the drop. Both statements
                        // share one try, so a failure here skips the drop and is only logged.
                        command.CommandText = $"EXEC msdb.dbo.sp_delete_database_backuphistory @database_name = N'{database}'";
                        DC.WriteLog(command.CommandText, EAFLog.MsgType.INFO, DC.IsDebug, false);
                        command.ExecuteNonQuery();

                        command.CommandText = string.Format("DROP DATABASE {0}", database);
                        DC.WriteLog(command.CommandText, EAFLog.MsgType.INFO, DC.IsDebug, false);
                        command.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        DC.WriteLog(command.CommandText, e.Message, EAFLog.MsgType.Error, true, false);
                    }
                }
            }
        }


        /// <summary>
        /// 压缩数据库
        /// </summary>
        public void ResizeDataBase()
        {
           // Shrinks the current database by name through DC's own connection.
           DC.RunSql("DBCC SHRINKDATABASE(N'" + DC.Conn.Ado.Connection.Database + "' )");
        }

        public System.Data.DbType GetDBType(string DBTypeInDB)
        {
            // Finds the SqlDbType whose name matches case-insensitively, so nvarchar gives
            // NVarChar, then converts it with DataTypeCover. An unknown name leaves FirstOrDefault
            // returning the enum's default, BigInt, which is what gets converted.
            return DataTypeCover.ToDbType(EnumEx.GetValues<SqlDbType>().Where(c => c.ToString().ToLower() == DBTypeInDB.ToLower()).FirstOrDefault());
        }

        /// <summary>
        /// Reads names and types from the compatibility views for user tables ('u') or views ('v')
        /// with the given name. Joining on xusertype gives each column once, under its own type.
        /// </summary>
        public List<Dictionary<string, object>> GetViewColumns(string ViewName)
        {
            // Returns one dictionary per column, keyed ColumnsName and ColumnsType.
            return DC.GetList("Select c.name As ColumnsName , t.name As ColumnsType From SysObjects As o , SysColumns As c , SysTypes As t Where o.type in ('u','v') And o.id = c.id And c.xusertype = t.xusertype And o.Name = {0}", ViewName);
        }

        public string[] GetViews()
        {
            // Returns the names of all views in the current database, from every schema.
            return DC.GetList<string>("select name from SYS.views").ToArray();
        }

        public string GetColumnTypeSql(DataColumnAttirbute column)
        {
            throw new NotSupportedException();
        }
    }
}
