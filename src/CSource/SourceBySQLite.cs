#if COREPLUS
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.Sqlite;
using System.Data.Common;
using BaseLibrary.CDataContext.CAttribute;
using BaseLibrary.ClassLibrary.EAFLog;
using BaseLibrary.ClassLibrary;


namespace BaseLibrary.CDataContext.CSource
{
    public partial class SourceBySQLite : CSource.ISource
    {
        public DataContext DC { get; set; }
        public CSYS_TRIGGER[] GetTrigger()
        {
            return DC.GetList<CSYS_TRIGGER>("select name as TriggerName, tbl_name as TableName, sql as Sql from sqlite_master where type='trigger' order by name").ToArray();
        }
        public string GetColumnSql(DataColumnAttirbute column, bool isAdd = true, bool IncludeNullTag = true)
        {
            var sql = $"\"{column.Att_DataSourceColumnName}\" ";
            sql += GetColumnTypeSql(column);
            if (column.IsPrimaryKey)
            {
                sql += $" PRIMARY KEY ";
            }
            if (column.IsIdentity)
            {
                sql += " AUTOINCREMENT ";
            }
            if (IncludeNullTag && !column.Att_AlowNULL)
            {
                sql += " NOT NULL";
            }
            if (!string.IsNullOrWhiteSpace(column.Att_DefaultValue_BySQLite))
            {
                sql += $" DEFAULT {column.Att_DefaultValue_BySQLite}";
            }
            return sql;
        }
        public string GetPrimaryKeySql(DataTableattirbute table)
        {
            foreach (DataColumnAttirbute c in table.ListColumns.Where(c => (c as DataColumnAttirbute).IsPrimaryKey))
            {
                return $"CONSTRAINT {c.Att_PrimaryKeyName} PRIMARY KEY ({c.Att_DataSourceColumnName})";
            }
            return "";
        }
        public void CheckTable(DataTableattirbute[] tables)
        {
            foreach (string viewName in DC.GetList<string>("select name from sqlite_master where type='view'").ToArray())
            {
                DC.RunSql($"drop view {viewName}");
            }
            foreach (DataTableattirbute table in tables)
            {
                var tableSqlite = GetTables();
                var sql_table = $"CREATE TABLE \"{table.Att_Name}\"({string.Join(" , ", table.ListColumns.Where(c => c.Att_IsInDataBase).Select(c => GetColumnSql(c as DataColumnAttirbute)).ToArray())});";
                if (tableSqlite.Count(c => c.TableName == table.Att_Name) == 0)
                {
                    try
                    {
                        DC.RunSql(sql_table);
                        var data = System.Reflection.Assembly.GetAssembly(table.Type).CreateInstance(table.Type.FullName) as CEntity;
                        var defaultDataList = data.OnCreated().ToList<CEntity>();
                        DC.Save<CEntity>(defaultDataList);
                    }
                    catch (Exception ex)
                    {
                        DC.WriteLog(ex.Message, MsgType.Error);
                    }
                }
                else
                {
                    var olds = DC.GetList("select * from sqlite_master where tbl_name={0} and type='index'", table.Att_Name);
                    if (olds != null && olds.Count > 0)
                    {
                        foreach (var old_index in olds)
                        {
                            if (table.ListColumns.Count(c =>
                            {
                                return $"CREATE INDEX \"{(c as DataColumnAttirbute).Att_IndexesName}\" ON \"{table.Att_Name}\"(\"{c.Att_DataSourceColumnName}\" ASC)" == string.Format("{0}", old_index["sql"]);
                            }) == 0)
                            {
                                try
                                {
                                    DC.RunSql($"DROP INDEX \"{string.Format("{0}", old_index["name"])}\";");
                                }
                                catch (Exception ex)
                                {
                                    DC.WriteLog(ex.Message, MsgType.Error);
                                }

                            }
                        }
                    }

                    var columns_Olds = DC.GetList($"pragma table_info({table.Att_Name})");
                    bool isChanged = false;
                    foreach (ColumnAttribute column in table.ListColumns.Where(c => c.Att_IsInDataBase))
                    {
                        var old_fined = columns_Olds.FirstOrDefault(c => string.Format("{0}", c["name"]) == column.Att_DataSourceColumnName);
                        if (old_fined == null)
                        {
                            //修改字段
                            isChanged = true;
                            break;
                        }
                        if ((column as DataColumnAttirbute).IsPrimaryKey)
                        {
                            continue;
                        }
                        if ((string.Format("{0}", old_fined["type"]).Trim().ToUpper() != GetColumnTypeSql((column as DataColumnAttirbute)).Trim().ToUpper())
                            || ((column as DataColumnAttirbute).Att_AlowNULL == (DataConver.ToSByte(old_fined["notnull"]) == 1))
                            || string.Format("{0}", old_fined["dflt_value"]) != ((column as DataColumnAttirbute).Att_DefaultValue_BySQLite ?? ""))
                        {
                            //修改字段
                            isChanged = true;
                            break;
                        }
                    }

                    if (isChanged)
                    {
                        var indexes = DC.GetList("select * from sqlite_master where tbl_name={0} and type='index'", table.Att_Name);
                        if (indexes != null && indexes.Count > 0)
                        {
                            foreach (var old_index in indexes)
                            {
                                try
                                {
                                    DC.RunSql($"DROP INDEX \"{string.Format("{0}", old_index["name"])}\";");
                                }
                                catch (Exception ex)
                                {
                                    DC.WriteLog(ex.Message, MsgType.Error);
                                }

                            }
                        }
                        lock (DC)
                        {
                            var tableNewName = $"{table.Att_Name.ToLower()}_back";
                            try { DC.RunSql($"drop table {tableNewName}"); } catch { }
                            var columns_fined = table.ListColumns.Where(c => c.Att_IsInDataBase).Select(c => c as DataColumnAttirbute).ToList();
                            CEntity data = System.Reflection.Assembly.GetAssembly(table.Type).CreateInstance(table.Type.FullName) as CEntity;
                            // The rows are moved in one transaction, so a failed copy leaves the old table as it was.
                            using (DBConn conn = DC.OpenConn())
                            using (DBTransaction trans = new DBTransaction(conn.Conn))
                            {
                                foreach (var col_old in columns_Olds)
                                {
                                    var col_old_fined = columns_fined.FirstOrDefault(c => c.Att_DataSourceColumnName.ToUpper() == string.Format("{0}", col_old["name"]).ToUpper());
                                    if (col_old_fined != null)
                                    {
                                        if (!col_old_fined.Att_AlowNULL)
                                        {
                                            trans.CreateRunCommandCreateCommand(@"update ""main"".""" + table.Att_Name + @""" set """ + col_old_fined.Att_DataSourceColumnName + @"""={0} where """ + col_old_fined.Att_DataSourceColumnName + @""" is null ", data.GetValue(col_old_fined.Att_Column));
                                        }
                                    }
                                }
                                trans.CreateRunCommandCreateCommand($"ALTER TABLE \"main\".\"{table.Att_Name}\" RENAME TO \"{tableNewName}\";");

                                var columns_creat = new Dictionary<string, string>();
                                foreach (var col_fined in columns_fined)
                                {
                                    columns_creat.Add(col_fined.Att_DataSourceColumnName, GetColumnSql(col_fined));
                                }
                                foreach (var col_old in columns_Olds)
                                {
                                    var col_oldName = string.Format("{0}", col_old["name"]);
                                    if (string.IsNullOrWhiteSpace(columns_creat.Keys.FirstOrDefault(c => c.ToLower() == col_oldName.ToLower())))
                                    {
                                        columns_creat.Add(col_oldName, string.Format("\"{0}\" {1}", col_oldName, col_old["type"]));
                                    }
                                }
                                sql_table = $"CREATE TABLE \"{table.Att_Name}\"({ string.Join(" , ", columns_creat.Select(c => c.Value).ToArray())});";
                                trans.CreateRunCommandCreateCommand(sql_table);
                                var insertColumns = new List<string>();
                                var selectColumns = new List<string>();
                                List<object> newColumnValues = new List<object>();
                                foreach (var c in columns_Olds.Select(c => $"\"{c["name"]}\""))
                                {
                                    insertColumns.Add(c);
                                    selectColumns.Add(c);
                                }
                                int index = 0;
                                foreach (var c in columns_fined.Where(c => !(columns_Olds.Select(d => $"{d["name"]}".ToLower()).Contains(c.Att_DataSourceColumnName.ToLower()))))
                                {
                                    insertColumns.Add($"\"{c.Att_DataSourceColumnName}\"");
                                    selectColumns.Add("{" + index.ToString() + "}");
                                    newColumnValues.Add(data.GetValue(c.Att_Column));
                                    index++;
                                }
                                trans.CreateRunCommandCreateCommand($"insert into \"main\".\"{table.Att_Name}\"({string.Join(",", insertColumns.ToArray())}) select {string.Join(",", selectColumns.ToArray())} from \"{tableNewName}\";", newColumnValues.ToArray());
                                trans.Commit();
                            }
                            DC.RunSql($"UPDATE \"sqlite_sequence\" SET seq = 1 WHERE name = '{table.Att_Name}';");
                            DC.RunSql($"drop table {tableNewName}");
                        }
                    }
                }                
                //创建索引
                foreach (DataColumnAttirbute c in table.ListColumns.Where(c => (c as DataColumnAttirbute).Att_ISIndexes))
                {
                    if (DC.GetList<int>("select count(*) from sqlite_master where tbl_name={0} and type='index' and name={1}", table.Att_Name, c.Att_IndexesName).FirstOrDefault() == 0)
                    {
                        try
                        {
                            DC.RunSql($"CREATE INDEX \"{c.Att_IndexesName}\" ON \"{table.Att_Name}\"(\"{c.Att_DataSourceColumnName}\" ASC); ");
                        }
                        catch (Exception ex)
                        {
                            DC.WriteLog(ex.Message, MsgType.Error);
                        }
                    }
                }
            }
        }
        public void CheckView(DataViewAttribute[] views)
        {
            foreach (var v in views.Where(c => !string.IsNullOrWhiteSpace(c.Select_sqlSqlite)))
            {
                string sql_view_old = DC.GetList<string>("select sql from sqlite_master where type='view' and name={0} order by name", v.Att_Name).FirstOrDefault();
                string sql_view_new = $"Create View {v.Att_Name} as {v.Select_sqlSqlite}";
                try
                {
                    if (string.IsNullOrWhiteSpace(sql_view_old))
                    {
                        DC.RunSql(sql_view_new);
                    }
                    else
                    {
                        if (sql_view_new != sql_view_old)
                        {
                            DC.RunSql($"drop view {v.Att_Name}");
                            DC.RunSql(sql_view_new);
                        }
                    }
                }
                catch (Exception ex)
                {
                    DC.WriteLog(ex.Message, MsgType.Error);
                }
            }
        }
        public void CheckModule(SqlModuleAttribute[] modules)
        {

        }
        /// <summary>
        /// 读取pragma table_info: 类型名与长度、小数位分开, 主键名为PK_表名, 索引为CREATE INDEX建的索引
        /// </summary>
        public CSYS_TableColumn[] GetColumns(string tableName, string schemaName)
        {
            return DC.GetList<CSYS_TableColumn>(@"select {0} as TableName, p.name as ColumnName,
case when instr(p.type,'(')>0 then substr(p.type,1,instr(p.type,'(')-1) else p.type end as ColumnDataType,
case when instr(p.type,'(')>0 then cast(substr(p.type,instr(p.type,'(')+1) as integer) else 0 end as ColumnDataLength,
case when instr(p.type,',')>0 then cast(substr(p.type,instr(p.type,',')+1) as integer) else 0 end as DecimalDigit,
p.""notnull""=0 as IsNullAble,
case when p.pk>0 and (select sql from sqlite_master where type='table' and name={0}) like '%AUTOINCREMENT%' then 1 else 0 end as IsIndentity,
case when p.pk>0 then 'PK_'||{0} end as PrimaryKeyName,
(select il.name from pragma_index_list({0}) il, pragma_index_info(il.name) ii where ii.name=p.name and il.origin='c' limit 1) as Indexes_Name,
p.dflt_value as DefaultValue
from pragma_table_info({0}) p order by p.cid", tableName).ToArray();
        }
        public CSYS_Table[] GetTables()
        {
            return DC.GetList<CSYS_Table>("select name as tableName from sqlite_master where type='table' order by name").ToArray();
        }
        public void Insert<T>(T _entity, IDbCommand command)
        {
            var entity = _entity as CEntity;
            command.Parameters.Clear();
            var tableScheme = entity.GetSchema() as DataTableattirbute;
            List<string> valueStr = new List<string>();
            List<string> columnStr = new List<string>();
            for (int c = 0; c < tableScheme.ListColumns.Count(); c++)
            {
                if (tableScheme.ListColumns[c].Att_IsInDataBase && !(tableScheme.ListColumns[c] as DataColumnAttirbute).IsIdentity)
                {
                    columnStr.Add(tableScheme.ListColumns[c].Att_DataSourceColumnName);
                    valueStr.Add(string.Format("@value{0}", c));
                    command.Parameters.Add(GetParameter($"@value{c}", entity.GetValue(tableScheme.ListColumns[c].Att_Column), tableScheme.ListColumns[c] as DataColumnAttirbute));
                }
            }
            command.CommandText = string.Format("insert into {0}({1}) values({2})", tableScheme.Att_Name, string.Join(" , ", columnStr.ToArray()), string.Join(" , ", valueStr.ToArray()));
            command.ExecuteNonQuery();
            var identity = tableScheme.ListColumns.Select(c => (DataColumnAttirbute)c).FirstOrDefault(c => c.IsIdentity);
            //数据库中没'identity'，此处不关闭isautoincrementalid并解锁代码前，每个表只能有一个IsIdentity
            if (identity != null)
            {
                command.Parameters.Clear();
                command.CommandText = string.Format("select max({0}) from {1}", identity.Att_DataSourceColumnName, tableScheme.Att_Name);
                int i = DataConver.ToInt(command.ExecuteScalar());
                entity.SetValue(identity.Att_Column, i);
            }
            entity.SetStatu(EEntityStatus.None);
        }
        public void Update<T>(T _entity, IDbCommand command)
        {
            CEntity entity = _entity as CEntity;
            command.Parameters.Clear();
            DataTableViewBaseAttribute tableScheme = entity.GetSchema();
            var columnIdentity = tableScheme.ListColumns.Select(c => (DataColumnAttirbute)c).FirstOrDefault(c => c.IsIdentity);
            var columnPK = tableScheme.ListColumns.Select(c => (DataColumnAttirbute)c).FirstOrDefault(c => c.IsPrimaryKey);
            List<string> sets = new List<string>();
            List<string> wheres = new List<string>();
            var changedColumns = entity.GetChangeColumns();
            if (changedColumns.Count() == 0) return;
            if (columnIdentity != null)
            {
                for (int i = 0; i < tableScheme.ListColumns.Count(); i++)
                {
                    if (tableScheme.ListColumns[i].Att_IsInDataBase && (tableScheme.ListColumns[i] as DataColumnAttirbute) != columnIdentity && changedColumns.Count(c => c == tableScheme.ListColumns[i].Att_Column) != 0)
                    {
                        sets.Add($"{tableScheme.ListColumns[i].Att_DataSourceColumnName}=@value{i}");
                        command.Parameters.Add(GetParameter($"@value{i}", entity.GetValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));
                    }
                }
                wheres.Add($"{columnIdentity.Att_DataSourceColumnName}=@oldValue");
                command.Parameters.Add(GetParameter($"@oldValue", entity.GetDefaultValue(columnIdentity.Att_Column), columnIdentity));
            }
            else if (columnPK == null)
            {
                for (int i = 0; i < tableScheme.ListColumns.Count; i++)
                {
                    if (tableScheme.ListColumns[i].Att_IsInDataBase && changedColumns.Count(c => c == tableScheme.ListColumns[i].Att_Column) != 0)
                    {
                        sets.Add($"{tableScheme.ListColumns[i].Att_DataSourceColumnName}=@value{i}");
                        command.Parameters.Add(GetParameter($"@value{i}", entity.GetValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));
                    }
                }
                for (int i = 0; i < tableScheme.ListColumns.Count(); i++)
                {
                    if (tableScheme.ListColumns[i].Att_IsInDataBase)
                    {
                        if (entity.GetDefaultValue(tableScheme.ListColumns[i].Att_Column) == null)
                        {
                            wheres.Add($"{tableScheme.ListColumns[i].Att_DataSourceColumnName} is null");
                        }
                        else
                        {
                            wheres.Add($"{tableScheme.ListColumns[i].Att_DataSourceColumnName}=@oldValue{i}");
                            command.Parameters.Add(GetParameter($"@oldValue{i}", entity.GetDefaultValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < tableScheme.ListColumns.Count(); i++)
                {
                    if (tableScheme.ListColumns[i].Att_IsInDataBase && (tableScheme.ListColumns[i] as DataColumnAttirbute) != columnPK && changedColumns.Count(c => c == tableScheme.ListColumns[i].Att_Column) != 0)
                    {
                        sets.Add($"{tableScheme.ListColumns[i].Att_DataSourceColumnName}=@value{i}");
                        command.Parameters.Add(GetParameter($"@value{i}", entity.GetValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));
                    }
                }
                wheres.Add($"{columnPK.Att_DataSourceColumnName}=@oldValue");
                command.Parameters.Add(GetParameter($"@oldValue", entity.GetDefaultValue(columnPK.Att_Column), columnPK));
            }
            if (sets.Count == 0) return;//只有键列变化
            command.CommandText = string.Format("update {0} set {1} where {2}", tableScheme.Att_Name, string.Join(" , ", sets.ToArray()), string.Join(" and ", wheres.ToArray()));
            command.ExecuteNonQuery();
            entity.SetStatu();
        }
        public IDbDataParameter GetParameter(string parameterName, object value, DataColumnAttirbute column)
        {
            if (value == null && column.Att_AlowNULL == false && column.Att_DataType == System.Data.DbType.String)
            {
                value = "";
            }
            var dbtype = System.Data.DbType.String;
            switch (column.Att_DataType_SQLite)
            {
                case Microsoft.Data.Sqlite.SqliteType.Blob:
                    dbtype = System.Data.DbType.Binary;
                    break;
                case Microsoft.Data.Sqlite.SqliteType.Integer:
                    dbtype = System.Data.DbType.Int32;
                    break;
                case Microsoft.Data.Sqlite.SqliteType.Real:
                    dbtype = System.Data.DbType.Decimal;
                    break;
                default:
                    dbtype = System.Data.DbType.String;
                    break;
            }
            var param = new Microsoft.Data.Sqlite.SqliteParameter(parameterName, column.Att_DataType_SQLite) { Value = value, IsNullable = column.Att_AlowNULL, DbType = dbtype };
            if (value == null)
                param.Value = DBNull.Value;
            else if (column.Att_DataType == DbType.Date || column.Att_DataType == DbType.DateTime || column.Att_DataType == DbType.DateTime2)
            {
                if (param.Value as DateTime? == DateTime.MinValue)
                {
                    param.Value = DateTime.Now;
                }
            }
            if (param.Value is DateTime) param.Value = string.Format("{0:yyyy-MM-dd HH:mm:ss}", param.Value);
            return param;
        }
        public IDbDataParameter GetParameter(int index, object value, DataColumnAttirbute column)
        {
            if (value == null && column.Att_AlowNULL == false && column.Att_DataType == System.Data.DbType.String)
            {
                value = "";
            }
            var param = new Microsoft.Data.Sqlite.SqliteParameter($"@value{index}", column.Att_DataType_SQLite) { SourceColumn = column.Att_DataSourceColumnName, Value = value, IsNullable = column.Att_AlowNULL };
            if (value == null)
                param.Value = DBNull.Value;
            else if (column.Att_DataType == DbType.Date || column.Att_DataType == DbType.DateTime || column.Att_DataType == DbType.DateTime2)
            {
                if (param.Value as DateTime? == DateTime.MinValue)
                {
                    param.Value = DateTime.Now;
                }
            }
            if (param.Value is DateTime) param.Value = string.Format("{0:yyyy-MM-dd HH:mm:ss}", param.Value);
            return param;
        }
        public void Delete<T>(T _entity, IDbCommand command)
        {
            var entity = _entity as CEntity;
            command.Parameters.Clear();
            DataTableViewBaseAttribute tableScheme = entity.GetSchema();
            string sql = "delete from " + tableScheme.Att_Name + " where ";
            var columnIdentity = tableScheme.ListColumns.Select(c => (DataColumnAttirbute)c).FirstOrDefault(c => c.IsIdentity);
            if (columnIdentity == null)//当没有IDentity列时，用oldValue匹配where
            {
                command.CommandText = sql + string.Join(" and ", tableScheme.ListColumns.Where(c => c.Att_IsInDataBase).Select(c =>
                {
                    if (entity.GetDefaultValue(c.Att_Column) == null) return $"{c.Att_DataSourceColumnName} is null";
                    return $"{c.Att_DataSourceColumnName}=@value{tableScheme.ListColumns.IndexOf(c)}";
                }));
                for (int c = 0; c < tableScheme.ListColumns.Count; c++)
                {
                    command.Parameters.Add(new Microsoft.Data.Sqlite.SqliteParameter("@value" + c.ToString(), entity.GetDefaultValue(tableScheme.ListColumns[c].Att_Column)));
                }
            }
            else
            {
                command.CommandText = sql + $"{columnIdentity.Att_DataSourceColumnName}=@value";
                command.Parameters.Add(new Microsoft.Data.Sqlite.SqliteParameter("@value", entity.GetDefaultValue(tableScheme.ListColumns.Select(c => (DataColumnAttirbute)c).FirstOrDefault(c => c.IsIdentity).Att_Column)));
            }
            command.ExecuteNonQuery();
            entity.SetStatu(EEntityStatus.Deleted);
        }
        public void Clear<T>(IDbCommand command)
        {
            var tableScheme = DC.GetSchema(typeof(T));
            DC.RunSql($"delete from {tableScheme.Att_Name}");
        }
        public void CreateDataBase(string fileName, string logFileName) { }
        public IDbConnection createDataBase(string connectionString, string dataBase = null, string fileName = null, string logFileName = null)
        {
            try
            {
                using (var connection = new Microsoft.Data.Sqlite.SqliteConnection())
                {
                    //SQLite的库即文件: 打开时创建, VACUUM写入库头
                    connection.ConnectionString = string.IsNullOrWhiteSpace(fileName) ? connectionString : ConnectionChange(connectionString, fileName);
                    connection.Open();
                    using (var command = connection.CreateCommand())

                    {
                        command.CommandText = "VACUUM";
                        command.ExecuteNonQuery();
                    }
                    connection.Close();
                    return new Microsoft.Data.Sqlite.SqliteConnection(connection.ConnectionString);
                }
            }
            catch (Exception ex)
            {
                DC?.WriteLog(ex.Message, MsgType.Error);
                return null;
            }
        }
        public void DropDataBase() { }
        public void ResizeDataBase() { }

        public string GetColumnTypeSql(DataColumnAttirbute column)
        {
            string sql = column.Att_DataType_SQLite.ToString();
            if (column.Att_DataType_SQLite == SqliteType.Real)
            {
                if (column.Att_DataLength <= 0 || column.Att_DataLength > 100)
                {
                    column.Att_DataLength = 18;
                }
                sql += $"({column.Att_DataLength},{column.Att_DecimalDigit})";
            }
            else if (column.Att_DataLength > 0 && column.Att_DataLength < int.MaxValue)
            {
                sql += $"({column.Att_DataLength})";
            }
            return sql;
        }

        public System.Data.DbType GetDBType(string DBTypeInDB)
        {
            // decimal and numeric name no storage class: SQLite gives them NUMERIC affinity
            if (DBTypeInDB.ToLower() == "decimal" || DBTypeInDB.ToLower() == "numeric")
            {
                return System.Data.DbType.Decimal;
            }
            return DataTypeCover.ToDbType(BaseLibrary.ClassLibrary.EnumEx.GetValues<Microsoft.Data.Sqlite.SqliteType>().FirstOrDefault(c => c.ToString().ToLower() == DBTypeInDB.ToLower()));
        }
    }
}
#endif
