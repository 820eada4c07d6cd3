/*
 * Implements the Oracle side of the data layer. It turns column and table attributes into Oracle
 * DDL, brings live schema in line with the declared attributes, and builds parameterized insert,
 * update and delete statements for entities. CheckTable reads the data dictionary through
 * GetColumns and compares each column's type, length, nullability, primary key, index, default and
 * comment with the attributes, then issues ALTER, CREATE, DROP and COMMENT statements through DC.
 * Identity columns are backed by a sequence named SQ_ plus the table name; CheckTable creates it
 * and Insert draws from it. Insert, Update and Delete fill the caller's command with GetParameter
 * values and change the entity's status only after the statement runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseLibrary.CDataContext;
using BaseLibrary.CDataContext.CAttribute;
using System.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;
using BaseLibrary.ClassLibrary;
using System.Reflection;
namespace BaseLibrary.CDataContext.CSource
{
    /// <summary>
    /// Oracle implementation of ISource. Members with no Oracle form here throw
    /// NotSupportedException.
    /// </summary>
    class SourceByOracle :ISource
    {
        /// <summary>
        /// Every query, statement and log entry in this class goes through this context, so it must
        /// be assigned before any method that uses it is called.
        /// </summary>
        public DataContext DC { get; set; }
        /// <summary>
        /// Maps a provider type to the Oracle type name used both in DDL and when comparing with
        /// the live column type. Any type not listed falls back to the upper-cased GetName of the
        /// value.
        /// </summary>
        public string GetDataSourceTypeName(OracleDbType AppDataType)
        {
            switch (AppDataType)
            {
                case OracleDbType.Byte:
                case OracleDbType.Int16:
                case OracleDbType.Int32:
                case OracleDbType.Decimal:
                // The four integer types and Decimal all become NUMBER here. GetColumnSql adds the
                // width or precision that tells them apart.
                case OracleDbType.Int64: return "NUMBER"; break;
                case OracleDbType.Single: return "FLOAT"; break;
                case OracleDbType.BinaryFloat: return "BINARY_FLOAT"; break;
                case OracleDbType.Double: return "DOUBLE PRECISION"; break;
                case OracleDbType.BinaryDouble: return "BINARY_DOUBLE"; break;
                // Char and NChar map to variable-length types. GetColumnSql then gives them a
                // length of 1.
                case OracleDbType.Char: return "VARCHAR2"; break;
                case OracleDbType.NChar: return "NVARCHAR2"; break;
                case OracleDbType.TimeStampLTZ: return "TIMESTAMP WITH LOCAL TIME ZONE"; break;
                case OracleDbType.TimeStampTZ: return "TIMESTAMP WITH TIME ZONE"; break;
                case OracleDbType.IntervalDS: return "INTERVAL DAY TO SECOND"; break;
                default:
                    return AppDataType.GetName().ToUpper();
            }
        }
        /// <summary>
        /// Builds one column definition: the upper-cased column name, the type name, a size suffix
        /// chosen by type, and optionally NULL or NOT NULL. For example, a nullable Varchar2 column
        /// named code with length 0 yields 'CODE VARCHAR2(255) NULL '.
        /// </summary>
        public string GetColumnSql(DataColumnAttirbute column, bool isAdd = true, bool IncludeNullTag = true)
        {
            string colsql = column.Att_DataSourceColumnName.ToUpper() + " " + this.GetDataSourceTypeName(column.Att_DataType_Oracle);
            switch (column.Att_DataType_Oracle)
            {
                // Digit counts follow each integer type's range: 3 for a byte, 5 for Int16 and 10
                // for Int32. Int64 gets bare NUMBER.
                case OracleDbType.Byte:
                    colsql += "(3)";
                    break;
                case OracleDbType.Int16:
                    colsql += "(5)";
                    break;
                case OracleDbType.Int32:
                    colsql += "(10)";
                    break;
                case OracleDbType.Char://字符变成1长度
                case OracleDbType.NChar:
                    colsql += "(1)";
                    break;
                case OracleDbType.NVarchar2:
                case OracleDbType.Varchar2:
                    // A length of 0 or int.MaxValue is treated as unset and becomes 255. A length
                    // of 50 gives (50).
                    if (column.Att_DataLength == 0 || column.Att_DataLength == int.MaxValue)
                        colsql += "(255)";
                    else
                        colsql += $"({column.Att_DataLength})";
                    break;
                case OracleDbType.Decimal:
                    {
                        // Precision and scale are written only when a length is set; otherwise the
                        // type stays plain NUMBER. For example, length 18 with 2 decimal digits
                        // gives NUMBER(18,2).
                        if (column.Att_DataLength > 0)
                            colsql += $"({column.Att_DataLength},{column.Att_DecimalDigit})";
                    }
                    break;
            }
            // The identity rule is written onto the attribute itself, so later readers of
            // Att_AlowNULL, such as CheckTable's nullability steps, also see false.
            if (column.IsIdentity)
                column.Att_AlowNULL = false;
            // CheckTable passes false when it adds a non-null column to an existing table.
            // Existing rows can then be filled before NOT NULL is applied.
            if (IncludeNullTag)
                colsql += column.Att_AlowNULL ? " NULL " : " NOT NULL ";
            return colsql;
        }
        /// <summary>
        /// Returns the constraint clause for the first column marked as primary key. Returns an
        /// empty string when no column is marked.
        /// </summary>
        public string GetPrimaryKeySql(DataTableattirbute table)
        {
            foreach (DataColumnAttirbute pk in table.ListColumns.Where(c => (c as DataColumnAttirbute).IsPrimaryKey))
                return $"CONSTRAINT {pk.Att_PrimaryKeyName} PRIMARY KEY ({pk.Att_DataSourceColumnName})";
            return "";
        }
        /// <summary>
        /// Reconciles each declared table with the database in a fixed order. First it drops
        /// primary keys, defaults and indexes that the attributes no longer declare. Next it
        /// creates the table, or adds and alters its columns. Last it adds missing primary keys,
        /// indexes, defaults, column comments and the table comment. The drops must come first
        /// because Oracle allows one primary key per table, so an old key must go before a
        /// differently named one is added. Constraint, index and comment failures are logged and
        /// skipped. Table creation, column changes and sequence creation are not wrapped, so their
        /// exceptions leave the method.
        /// </summary>
        public void CheckTable(DataTableattirbute[] tables)
        {
            var list_readyTable = this.GetTables();
            foreach (var df in tables)
            {
                // GetColumns returns one row per column and index pair, with the primary key name
                // filled only when that index backs the primary key constraint.
                var ColumnList = GetColumns(df.Att_Name);
                // A live primary key is dropped when no declared primary-key column carries both
                // the same constraint name and the same column name.
                foreach (var pk_Source in ColumnList.Where(c => c.PrimaryKeyName!=null))
                {
                    if (df.ListColumns.Select(c => c as DataColumnAttirbute).Count(c =>$"{c.Att_PrimaryKeyName}".ToUpper()==$"{pk_Source.PrimaryKeyName}".ToUpper()
                    && $"{c.Att_DataSourceColumnName}".ToUpper()==$"{pk_Source.ColumnName}"
                     && c.IsPrimaryKey) <= 0)
                    {
                        try
                        {
                                this.DC.RunSql($"ALTER TABLE {df.Att_Name} DROP CONSTRAINT {pk_Source.PrimaryKeyName}");
                        }
                        catch (Exception ex)
                        {
                            this.DC.WriteLog(ex.Message,isEx:true);
                        }
                    }
                }
                // A live default that is set and does not start with 'null' is cleared when no
                // declared column has that name in Att_Column and the identical default text.
                // Comparing text this way means a default written differently but meaning the same
                // is still cleared and then re-added below.
                foreach (var co_Source in ColumnList.Where(c => c.DefaultValue != null && c.DefaultValue.ToLower().IndexOf("null")!=0))
                {
                    if (df.ListColumns.Select(c => c as DataColumnAttirbute).Count(c => c.Att_Column == co_Source.ColumnName
                    && c.Att_DefaultValue_ByOracle==co_Source.DefaultValue) <= 0)
                    {
                        try
                        {
                            this.DC.RunSql($"ALTER TABLE {df.Att_Name}  modify {co_Source.ColumnName}  default null");
                        }
                        catch (Exception ex)
                        {
                            this.DC.WriteLog(ex.Message, isEx: true);
                        }
                    }
                }
                // A non-primary-key index is dropped when no declared indexed column has the same
                // index name and column name, compared without case. The name is quoted so Oracle
                // drops it in the exact case the dictionary reports.
                foreach (var ix_Source in ColumnList.Where(c => c.Indexes_Name != null && c.PrimaryKeyName==null))
                {
                    if (df.ListColumns.Select(c => c as DataColumnAttirbute).Count(c => c.Att_IndexesName.ToUpper()==ix_Source.Indexes_Name.ToUpper()
                    && c.Att_DataSourceColumnName.ToUpper()==ix_Source.ColumnName.ToUpper()
                     && c.Att_ISIndexes) <= 0)
                    {
                        try
                        {
                            this.DC.RunSql($"DROP INDEX \"{ix_Source.Indexes_Name}\" ");
                        }
                        catch (Exception ex)
                        {
                            this.DC.WriteLog(ex.Message, isEx: true);
                        }
                    }
                }
                // No live columns means the table does not exist. It is created with every
                // in-database column, and NULL tags are included because there are no rows to fill
                // yet.
                if (ColumnList == null || ColumnList.Length == 0)
                {
                    this.DC.RunSql($"create table {df.Att_Name} ({string.Join(",", df.ListColumns.Where(c => c.Att_IsInDataBase).Select(c => this.GetColumnSql(c as DataColumnAttirbute)).ToArray())})");
                    // A fresh instance of the entity type supplies the seed rows returned by
                    // OnCreated once the table exists.
                    CEntity coEntity = Assembly.GetAssembly(df.Type).CreateInstance(df.Type.FullName) as CEntity;
                    for (int i = 0; i < df.ListColumns.Count; i++)
                    {
                        DataColumnAttirbute column = df.ListColumns[i] as DataColumnAttirbute;
                        // The sequence is created only when SQ_ plus the upper-cased table name is
                        // absent from user_sequences. Math.Max keeps minvalue and start at 1 or
                        // more; with an existing maximum of 40 the sequence starts at 40, and
                        // Insert's collision loop moves past any value already used.
                        if (column.IsIdentity && DC.GetList<int>("select count(*) from user_sequences where  sequence_name={0}", $"SQ_{df.Att_Name}".ToUpper()).FirstOrDefault()==0)
                        {
                            long maxValue = Math.Max(1, DC.GetList<long>($"select max({column.Att_DataSourceColumnName}) from {df.Att_Name}").FirstOrDefault());
                            DC.RunSql($"create sequence  SQ_{df.Att_Name} minvalue {maxValue} maxvalue 9999999999999999999999999999 start with {maxValue} increment by 1 cache 20");
                            
                        }
                    }
                    // The seed entities are saved only when OnCreated returns some. OnCreated is
                    // called a second time for the save, so it must return the seed rows on each
                    // call.
                    var eds = coEntity.OnCreated();
                    if (eds != null && eds.Length > 0)
                    {
                        DC.Save(coEntity.OnCreated().ToList());
                    }
                }
                else
                {
                    // For an existing table, each declared in-database column is matched to a live
                    // column by name, without case.
                    foreach (DataColumnAttirbute column in df.ListColumns.Where(c => c.Att_IsInDataBase))
                    {
                        CSYS_TableColumn dbc_Source = ColumnList.FirstOrDefault(c => c.ColumnName.ToUpper() == column.Att_DataSourceColumnName.ToUpper());
                        // A missing nullable column is added directly. A missing non-null column
                        // is added without a NULL tag, its rows are filled, and then NOT NULL is
                        // applied, because Oracle rejects a NOT NULL column with no default on a
                        // table that already has rows.
                        if (dbc_Source == null)
                        {
                            if (column.Att_AlowNULL)
                                this.DC.RunSql($"ALTER table {df.Att_Name} ADD {this.GetColumnSql(column)}");
                            else
                            {

                                this.DC.RunSql($"ALTER table {df.Att_Name} ADD {GetColumnSql(column, true, false)}");
                                CEntity coEntity = Assembly.GetAssembly(df.Type).CreateInstance(df.Type.FullName) as CEntity;
                                // The fill value is whatever a newly constructed entity holds for
                                // that property, so constructor and initializer values decide what
                                // existing rows receive.
                                var tempValue = coEntity.GetValue(column.Att_Column);
                                DC.RunSql("Update " + df.Att_Name + " set " + column.Att_DataSourceColumnName + "={0}", tempValue);
                                DC.RunSql($"ALTER table {df.Att_Name} MODIFY {column.Att_DataSourceColumnName} {(column.Att_AlowNULL ? " null " : " not null ")}");
                            }
                        }
                        else
                        {
                            //判断表字段是否需要修改
                            if (dbc_Source.ColumnDataType.ToLower() == "nvarchar2")//非UTF8编码，转换为字节
                                dbc_Source.ColumnDataLength /= 2;

                            // A live NVARCHAR2 length was just halved from bytes to characters;
                            // for example, 200 becomes 100 before the comparison. A MODIFY runs
                            // when a declared positive length differs from the live one or the
                            // type names differ. For example, a declared Varchar2 of 100 against a
                            // live VARCHAR2 of 50 gives MODIFY (NAME VARCHAR2(100)).
                            if ((dbc_Source.ColumnDataLength != column.Att_DataLength && column.Att_DataLength > 0)
                               || dbc_Source.ColumnDataType.ToLower() != this.GetDataSourceTypeName(column.Att_DataType_Oracle).ToLower())//需要修改的情况
                            {
                                // The NULL and NOT NULL tags are stripped from the definition, so
                                // this statement changes only type and size. Nullability is
                                // handled in the next steps.
                                this.DC.RunSql($"ALTER table {df.Att_Name} MODIFY ({GetColumnSql(column).Replace(" NOT NULL", "").Replace(" NULL ", "")})");
                            }
                            // Primary key columns are treated as non-null from here on, and the
                            // attribute keeps that value afterwards.
                            if (column.IsPrimaryKey)
                                column.Att_AlowNULL = false;

                            // When a column goes from nullable to non-null, rows holding null are
                            // first set to the new entity's value for that property so the
                            // constraint can be applied.
                            if (dbc_Source.IsNullAble && !column.Att_AlowNULL)
                            {//从可空 变为不可空
                                CEntity coEntity = Assembly.GetAssembly(df.Type).CreateInstance(df.Type.FullName) as CEntity;
                                var tempValue = coEntity.GetValue(column.Att_Column);
                                DC.RunSql("Update " + df.Att_Name + " set " + column.Att_DataSourceColumnName + "={0} where " + column.Att_DataSourceColumnName + " is null", tempValue);
                                DC.RunSql($"ALTER table {df.Att_Name} MODIFY {column.Att_DataSourceColumnName} {(" not null ")}");
                            }
                            else if (dbc_Source.IsNullAble != column.Att_AlowNULL)//变更可空状态
                            {
                                // The only mismatch left at this point is non-null to nullable,
                                // because the opposite case was handled above.
                                DC.RunSql($"ALTER table {df.Att_Name} MODIFY {column.Att_DataSourceColumnName} {(column.Att_AlowNULL ? " null " : " not null ")}");
                            }
                        }
                        //序号自动增加时，判断数据库最大值
                        if (column.IsIdentity && DC.GetList<int>("select count(*) from user_sequences where  sequence_name={0}", $"SQ_{df.Att_Name}".ToUpper()).FirstOrDefault() == 0)
                        {
                            // The same sequence rule as for a new table, so an identity column on
                            // an existing table also gets a sequence that starts at the current
                            // maximum.
                            long maxValue = Math.Max(1, DC.GetList<long>($"select max({column.Att_DataSourceColumnName}) from {df.Att_Name}").FirstOrDefault());
                            DC.RunSql($"create sequence SQ_{df.Att_Name} minvalue {maxValue} maxvalue 9999999999999999999999999999 start with {maxValue} increment by 1 cache 20");
                        }
                    }
                }
                //主键
                foreach (DataColumnAttirbute pk in df.ListColumns.Where(c => (c as DataColumnAttirbute).IsPrimaryKey && c.Att_IsInDataBase))
                {
                    // A declared primary key is added when no live row carries a constraint with
                    // that name, compared without case.
                    if (ColumnList.Count(c => (c.PrimaryKeyName !=null) && c.PrimaryKeyName.ToUpper() == pk.Att_PrimaryKeyName.ToUpper())<= 0)
                    {
                        try
                        {
                            this.DC.RunSql($"ALTER TABLE {df.Att_Name}  ADD CONSTRAINT {pk.Att_PrimaryKeyName} PRIMARY KEY ({pk.Att_DataSourceColumnName})");
                        }
                        catch (Exception ex)
                        {
                            this.DC.WriteLog(ex.Message, isEx: true);
                        }
                    }
                }
                //创建索引
                foreach (DataColumnAttirbute ix in df.ListColumns.Where(c => (c as DataColumnAttirbute).Att_ISIndexes && c.Att_IsInDataBase))
                { 
                    // Declared indexes are created only for columns that are not primary keys and
                    // only when no live index has that name. The primary key constraint already
                    // brings its own index.
                    if (!ix.IsPrimaryKey && ColumnList.Count(c => (c.Indexes_Name != null) &&c.Indexes_Name.ToUpper() == ix.Att_IndexesName.ToUpper()) <= 0)
                    {
                        try
                        {
                            this.DC.RunSql($"CREATE INDEX {ix.Att_IndexesName} ON {df.Att_Name}({ix.Att_DataSourceColumnName})");
                        }
                        catch (Exception ex)
                        {
                            this.DC.WriteLog(ex.Message, isEx: true);
                        }
                    }
                }
                //默认约束
                foreach (DataColumnAttirbute ix in df.ListColumns.Where(c => (c as DataColumnAttirbute).Att_DefaultValue_ByOracle != null && c.Att_IsInDataBase))
                {
                    // A default is set when no live row pairs that name with the identical default
                    // text. Because the comparison is on exact text, any textual difference causes
                    // the default to be reapplied.
                    if (ColumnList.Count(c => c.ColumnName == ix.Att_Column&&c.DefaultValue==ix.Att_DefaultValue_ByOracle)==0)
                    {
                        try
                        {
                            this.DC.RunSql($"ALTER TABLE {df.Att_Name} modify  {ix.Att_DataSourceColumnName} DEFAULT {ix.Att_DefaultValue_ByOracle}");
                        }
                        catch (Exception ex)
                        {
                            this.DC.WriteLog(ex.Message, isEx: true);
                        }
                    }
                }
                // Columns are read again because the earlier steps may have created or added
                // columns, and the comment step needs their current rows.
                ColumnList = GetColumns(df.Att_Name);
                foreach (DataColumnAttirbute column in df.ListColumns.Where(c => c.Att_IsInDataBase))
                {
                    if(!string.IsNullOrWhiteSpace( column.Extended_Property))
                    {
                        // A column comment is written when the live column is not found by exact
                        // name or its comment differs. Single quotes are doubled so the text stays
                        // inside the SQL literal.
                        var cp = ColumnList.FirstOrDefault(c => c.ColumnName == column.Att_DataSourceColumnName);
                        if (cp==null|| cp.Extended_Property != column.Extended_Property)
                        {
                            try
                            {
                                this.DC.RunSql($"COMMENT ON COLUMN {df.Att_Name}.{column.Att_DataSourceColumnName} is '{column.Extended_Property.Replace("'", "''")}'");
                            }
                            catch (Exception ex)
                            {
                                 this.DC.WriteLog(ex.Message, isEx: true);
                            }
                        }
                    }
                }
                // The live table comment is read once. It is rewritten only when a declared
                // comment exists and the live one is empty or different, so an empty declared
                // comment never clears an existing one.
                String Extended = this.DC.GetList<string>("select comments from user_tab_comments where table_name={0}", df.Att_Name).FirstOrDefault();
                if (!string.IsNullOrWhiteSpace(df.Extended_Property))
                {
                    try
                    {
                        if (string.IsNullOrWhiteSpace(Extended))
                            this.DC.RunSql($"COMMENT ON TABLE {df.Att_Name} is '{df.Extended_Property.Replace("'", "''")}'");
                        else if (df.Extended_Property != Extended)
                            this.DC.RunSql($"COMMENT ON TABLE {df.Att_Name} is '{df.Extended_Property.Replace("'", "''")}'");
                    }
                    catch (Exception ex)
                    {
                         this.DC.WriteLog(ex.Message, isEx: true);
                    }
                }
            }
        }
        /// <summary>
        /// Recreates every view that has a non-blank Select_sql. An existing view with the
        /// upper-cased name is dropped, then the view is created from the Oracle text. Each view
        /// has its own try, so one failure is logged and the loop goes on with the rest; a view
        /// that was dropped but failed to recreate stays absent.
        /// </summary>
        public void CheckView(DataViewAttribute[] views)
        {
            
            foreach (var view in views.Where(c => !string.IsNullOrWhiteSpace(c.Select_sql)))
            {
                // The fallback is written back onto the attribute, so later readers see
                // Select_sqlOracle as set.
                if (string.IsNullOrWhiteSpace(view.Select_sqlOracle))
                    view.Select_sqlOracle = view.Select_sql;
                try
                {
                    if (this.DC.GetList<int>("select count(1) from user_views where view_name={0}", view.Att_Name.ToUpper()).FirstOrDefault() > 0)
                        this.DC.RunSql($"drop view {view.Att_Name}");
                    string sql = string.Format("Create View {0} as {1}", view.Att_Name, view.Select_sqlOracle);
                    this.DC.RunSql(sql);
          
                    }
                catch (Exception ex)
                {
                    this.DC.WriteLog(ex.Message, isEx: true);
                }
            }
        }
        /// <summary>
        /// Creates or replaces one stored procedure per module when the generated text differs from
        /// the stored source. The stored source is read from all_source line by line, joined with
        /// CRLF. The generated text is 'PROCEDURE name (params) as body', and any textual
        /// difference triggers a rewrite.
        /// </summary>
        public void CheckModule(SqlModuleAttribute[] modules)
        {
            foreach (var module in modules)
            {
                string oldSql = string.Join("\r\n", this.DC.GetList<string>("select text from all_source where TYPE='PROCEDURE' AND  NAME={0} order by line", module.Att_Name).ToArray());
                List<string> paraSqlList = new List<string>();
                foreach (var item in module.List_Param)
                {
                    // This temporary column attribute only carries the parameter's Oracle type
                    // into GetDataSourceTypeName; no other field of it is read.
                    DataColumnAttirbute d = new DataColumnAttirbute() { Att_Column = item.Att_Name, Att_DataLength = item.Att_DataLength, Att_DataType = item.Att_DataType, Att_DataSourceColumnName = item.Att_Name, Att_DataType_Oracle = item.Att_DataType_Oracle };
                    string paraSql = item.Att_Name;

                    // Direction picks the mode keyword. For example, an Input parameter P_ID of
                    // type Int32 gives 'P_ID IN NUMBER'. Directions other than the three listed
                    // add no keyword.
                    switch (item.Att_Direction)
                    {
                        case ParameterDirection.Input: paraSql += " IN "; break;
                        case ParameterDirection.InputOutput: paraSql += " IN OUT "; break;
                        case ParameterDirection.Output: paraSql += " OUT "; break;
                    }


                    paraSql += GetDataSourceTypeName(d.Att_DataType_Oracle);
                    paraSqlList.Add(paraSql);
                }
                // Every generated procedure ends with the out cursor backDataRow, so the body can
                // return rows through it.
                paraSqlList.Add($"backDataRow out SYS_REFCURSOR");
                string newSql = string.Format("PROCEDURE {0} ({1}) as {2}", module.Att_Name, string.Join(",", paraSqlList.ToArray()), module.Module_SqlInOracle);
                if (newSql != oldSql)
                {
                    // The CREATE OR REPLACE prefix is added only after the comparison, because
                    // Oracle stores procedure source starting at the PROCEDURE keyword.
                    newSql = "CREATE OR REPLACE  \r\n" + newSql;
                    try
                    {
                        this.DC.RunSql(newSql);
                    }
                    catch (Exception ex)
                    {
                        this.DC.WriteLog(ex.Message, isEx: true);
                    }
                }
            }
        }
        /// <summary>
        /// Reads the dictionary rows for one table, upper-casing the name to match how Oracle
        /// stores unquoted names. The nullable flag is decoded from N/Y to 0/1. Index columns are
        /// left-joined, so a column in two indexes yields two rows and an unindexed column yields
        /// one row with a null index name. The primary key name is filled only when the joined
        /// index is the table's P constraint.
        /// </summary>
        public CSYS_TableColumn[] GetColumns(String tableName,string schemaName=null)
        {
            return  this.DC.GetList<CSYS_TableColumn>(@"select 
	user_tab_columns.table_name as tableName,
	user_tab_columns.column_name as columnName,
	user_tab_columns.data_type as columnDataType,
	cast(user_tab_columns.data_length as int) as columnDataLength,
	decode(user_tab_columns.nullable,'N',0,'Y',1) as isNullAble,
	user_constraints.constraint_name as PrimaryKeyName,
	user_ind_columns.index_name as Indexes_Name,
	user_tab_columns.data_default as defaultValue,
    user_col_comments.comments as Extended_Property
from user_tab_columns
	left join user_ind_columns on user_ind_columns.table_name=user_tab_columns.table_name and user_ind_columns.column_name=user_tab_columns.column_name
	left join user_constraints on user_constraints.constraint_type='P' and user_constraints.constraint_name=user_ind_columns.index_name and user_constraints.table_name=user_tab_columns.table_name
    left join user_col_comments on user_col_comments.table_name=user_tab_columns.table_name and user_col_comments.column_name=user_tab_columns.column_name
where user_tab_columns.table_name={0}", tableName.ToUpper()).ToArray();     //主键名，索引名，
        }
        /// <summary>
        /// Lists the names of tables owned by the connected user.
        /// </summary>
        public CSYS_Table[]  GetTables()
        {
            return   this.DC.GetList<CSYS_Table>("select table_name as tableName from user_tables").ToArray();
        }
        /// <summary>
        /// Triggers are not read for Oracle; this returns an empty array.
        /// </summary>
        public CSYS_TRIGGER[]  GetTrigger()
        {
                return  new CSYS_TRIGGER[0];
        }
        /// <summary>
        /// Builds an INSERT over every in-database column and runs it on the caller's command.
        /// Identity columns get the next sequence value inlined as a literal, and that value is
        /// written back to the entity. Other columns bind as :valueN, where N is the column's
        /// position in ListColumns. For example, ID (identity), NAME and AGE give 'insert into T(ID
        /// , NAME , AGE) values(41 , :value1 , :value2)'.
        /// </summary>
        public void Insert<T>(T _entity, IDbCommand command)
        {

            CEntity entity = _entity as CEntity;
            // Parameters left from an earlier use of the command are removed, so only this
            // statement's values bind.
            command.Parameters.Clear();
            DataTableattirbute scheme = entity.GetSchema() as DataTableattirbute;
            List<string> valueList = new List<string>();
            List<string> sourcefiledList = new List<string>();
            for (int i = 0; i < scheme.ListColumns.Count(); i++)
            {
                try
                {
                    if (!scheme.ListColumns[i].Att_IsInDataBase)
                        continue;

                    //自动增长列处理
                    if ((scheme.ListColumns[i] as DataColumnAttirbute).IsIdentity)
                    {
                        sourcefiledList.Add(scheme.ListColumns[i].Att_DataSourceColumnName);
                        long value = this.DC.GetList<long>($"select SQ_{scheme.Att_Name}.Nextval from dual").FirstOrDefault();
                        // While the drawn value already exists in the table, the sequence is
                        // dropped and recreated in its own connection and transaction to start one
                        // above the current maximum, and a new value is drawn. For example, a
                        // maximum of 57 with nextval 50 gives a sequence starting at 58.
                        while (this.DC.GetList<long>($"select count(*) from {scheme.Att_Name} where {scheme.ListColumns[i].Att_DataSourceColumnName}={value}").FirstOrDefault() > 0)
                        {
                            using (var db = this.DC.OpenConn())
                            {
                                using (var tr = new DBTransaction(db.Conn))
                                {
                                    long sqv = DataConver.ToLong(tr.CreateCommand($"select max({scheme.ListColumns[i].Att_DataSourceColumnName}) from {scheme.Att_Name}").ExecuteScalar(), 0) + 1;
                                    tr.CreateRunCommandCreateCommand($"drop sequence SQ_{scheme.Att_Name}");
                                    tr.CreateRunCommandCreateCommand($"create sequence SQ_{scheme.Att_Name} minvalue 1 maxvalue 9999999999999999999999999999 start with {sqv} increment by 1 cache 20");
                                    tr.Commit();

                                }
                            }
                            value = this.DC.GetList<long>($"select SQ_{scheme.Att_Name}.Nextval from dual").FirstOrDefault();
                            this.DC.WriteLog("插入获取序列"+value.ToString()+" "+scheme.Att_Name);
                        }
                        // A value of 0 means nothing was read from the sequence, and the insert is
                        // abandoned.
                        if (value == 0)
                            throw new Exception($"获取SQ_{scheme.Att_Name}.Nextval失败");
                        entity.SetValue(scheme.ListColumns[i].Att_Column, value);
                        valueList.Add(value.ToString());
                        continue;
                    }
                    sourcefiledList.Add(scheme.ListColumns[i].Att_DataSourceColumnName);
                    valueList.Add($":value{i}");
                    command.Parameters.Add(this.GetParameter($"value{i}", entity.GetValue(scheme.ListColumns[i].Att_Column), scheme.ListColumns[i] as DataColumnAttirbute));
                }
                catch (Exception ex)
                {
                    // Any failure while preparing a column is rethrown with the source column name
                    // appended, and the insert does not run.
                    throw new Exception($"{ex.Message}{scheme.ListColumns[i].Att_DataSourceColumnName}");
                }
            }
            command.CommandText = $"insert into {scheme.Att_Name}({string.Join(" , ", sourcefiledList.ToArray())}) values({string.Join(" , ", valueList.ToArray())})";
            try
            {
                this.DC.WriteLog(command.CommandText, isShowTime: this.DC.IsDebug);
                command.ExecuteNonQuery();
                entity.SetStatu();
                this.DC.WriteLog(command.CommandText + "完成", isShowTime: this.DC.IsDebug);
            }
            catch (Exception ex)
            {
                // A failed insert is logged and rethrown. The entity status changes only after
                // the insert succeeds.
                this.DC.WriteLog(command.CommandText, ex.Message, isEx: true);
                throw;
            }
        }
        /// <summary>
        /// Builds an UPDATE that sets only the columns reported by GetChangeColumns and finds the
        /// row by the original values from GetDefaultValue. The key is chosen in this order: the
        /// first identity column; otherwise, when there is no primary key, every in-database
        /// column; otherwise the first primary-key column. Nothing runs when no column changed or
        /// when only the key changed.
        /// </summary>
        public void Update<T>(T _entity, IDbCommand command)
        {
            CEntity entity = _entity as CEntity;
            command.Parameters.Clear();
            DataTableViewBaseAttribute tableScheme = entity.GetSchema();
            DataColumnAttirbute id = tableScheme.ListColumns.Select(c => c as DataColumnAttirbute).FirstOrDefault(c => c.IsIdentity);//自增长做为索引条件
            DataColumnAttirbute pk = tableScheme.ListColumns.Select(c => c as DataColumnAttirbute).FirstOrDefault(c => c.IsPrimaryKey);//主键做为索引条件
            List<string> valueList = new List<string>();
            List<string> onlyPKList = new List<string>();
            var changeColumns = entity.GetChangeColumns();
            if (changeColumns.Count()==0)
                return;

            //先更新普通列
            if (id != null)
            {
                // In the identity branch the identity column is never set. The WHERE compares it
                // with its original value.
                for (int i = 0; i < tableScheme.ListColumns.Count(); i++)
                {
                    if (tableScheme.ListColumns[i].Att_IsInDataBase && tableScheme.ListColumns[i] as DataColumnAttirbute != id && changeColumns.Count(c => c == tableScheme.ListColumns[i].Att_Column) != 0)
                    {
                        valueList.Add($"{tableScheme.ListColumns[i].Att_DataSourceColumnName}=:value{i}");
                        command.Parameters.Add(this.GetParameter($"value{i}", entity.GetValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));
                    }
                }
                onlyPKList.Add($"{id.Att_DataSourceColumnName}=:oldValue");
                command.Parameters.Add(this.GetParameter($"oldValue", entity.GetDefaultValue(id.Att_Column), id));
            }
            else if (pk == null)
            {
                // With neither an identity nor a primary key, the row is found through every
                // in-database column's original value. An original null uses 'is null', because '=
                // null' matches no row in SQL.
                for (int i = 0; i < tableScheme.ListColumns.Count; i++)
                {
                    if (tableScheme.ListColumns[i].Att_IsInDataBase && changeColumns.Count(c => c == tableScheme.ListColumns[i].Att_Column) != 0)
                    {
                        valueList.Add($"{tableScheme.ListColumns[i].Att_DataSourceColumnName}=:value{i}");
                        command.Parameters.Add(this.GetParameter($"value{i}", entity.GetValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));
                    }
                }
                for (int i = 0; i < tableScheme.ListColumns.Count(); i++)
                {
                    if (tableScheme.ListColumns[i].Att_IsInDataBase)//只有主键限制
                    {
                        if (entity.GetDefaultValue(tableScheme.ListColumns[i].Att_Column) == null)
                            onlyPKList.Add($"{tableScheme.ListColumns[i].Att_DataSourceColumnName} is null");
                        else
                        {
                            onlyPKList.Add($"{tableScheme.ListColumns[i].Att_DataSourceColumnName}=:oldValue{i}");
                            command.Parameters.Add(this.GetParameter($"oldValue{i}", entity.GetDefaultValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));
                        }

                    }
                }
            }
            else
            {
                // In the primary-key branch the key column is left out of SET and matched by its
                // original value, so changing the key alone produces no statement.
                for (int i = 0; i < tableScheme.ListColumns.Count(); i++)
                {
                    if (tableScheme.ListColumns[i].Att_IsInDataBase && tableScheme.ListColumns[i] as DataColumnAttirbute != pk && changeColumns.Count(c => c == tableScheme.ListColumns[i].Att_Column) != 0)
                    {
                        valueList.Add($"{tableScheme.ListColumns[i].Att_DataSourceColumnName}=:value{i}");
                        command.Parameters.Add(this.GetParameter($"value{i}", entity.GetValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));
                    }
                }
                onlyPKList.Add($"{pk.Att_DataSourceColumnName}=:oldValue");
                command.Parameters.Add(this.GetParameter($"oldValue", entity.GetDefaultValue(pk.Att_Column), pk));
            }

            if (valueList.Count == 0) return;//只有键列变化
            // For example, a changed NAME at position 1 with identity ID gives 'update T set
            // NAME=:value1 where ID=:oldValue'.
            command.CommandText = $"update {tableScheme.Att_Name} set {string.Join(" , ", valueList.ToArray())} where {string.Join(" and ", onlyPKList.ToArray())}";
            try
            {
                this.DC.WriteLog(command.CommandText, isShowTime: this.DC.IsDebug);
                command.ExecuteNonQuery();
                entity.SetStatu();
                this.DC.WriteLog(command.CommandText + "完成", isShowTime: this.DC.IsDebug);
            }
            catch (Exception ex)
            {
                this.DC.WriteLog(command.CommandText, ex.Message, isEx: true);
                throw;
            }

        }
        /// <summary>
        /// Creates an Oracle parameter of the column's provider type. Null becomes DBNull.Value,
        /// and for date types a DateTime.MinValue is replaced with the current local time, so an
        /// unset date is stored as the moment of writing.
        /// </summary>
        public IDbDataParameter GetParameter(string parameterName, object value, DataColumnAttirbute column)
        {
            OracleParameter parameter = new OracleParameter(parameterName, column.Att_DataType_Oracle)
            {
                Value = value,
                IsNullable = column.Att_AlowNULL
            };
            if (value == null) parameter.Value = DBNull.Value;
            if (parameter.DbType == DbType.Date || parameter.DbType == DbType.DateTime || parameter.DbType == DbType.DateTime2)
                if (parameter.Value as DateTime? == DateTime.MinValue)
                    parameter.Value = DateTime.Now;

            return parameter;
        }
        /// <summary>
        /// Applies the same value rules as the named overload, but the name is :value plus the
        /// index and SourceColumn is set to the column's source name.
        /// </summary>
        public IDbDataParameter GetParameter(Int32 index, object value, DataColumnAttirbute column)
        {
            OracleParameter parameter = new OracleParameter($":value{index}", column.Att_DataType_Oracle)
            {
                SourceColumn = column.Att_DataSourceColumnName,
                Value = value,
                IsNullable = column.Att_AlowNULL
            };
            if (value == null) parameter.Value = DBNull.Value;
            if (parameter.DbType == DbType.Date || parameter.DbType == DbType.DateTime || parameter.DbType == DbType.DateTime2)
                if (parameter.Value as DateTime? == DateTime.MinValue)
                    parameter.Value = DateTime.Now;

            return parameter;
        }
        /// <summary>
        /// Builds a DELETE for the entity. With an identity column the row is found by its original
        /// identity value alone. Otherwise every in-database column is compared with its original
        /// value, using 'is null' where the original is null.
        /// </summary>
        public void Delete<T>(T _entity, IDbCommand command)
        {

            CEntity entity = _entity as CEntity;
            command.Parameters.Clear();
            DataTableViewBaseAttribute tableScheme = entity.GetSchema();
            string command_prix_str = "delete from " + tableScheme.Att_Name + " where ";
            DataColumnAttirbute po = tableScheme.ListColumns.Select(c => c as DataColumnAttirbute).FirstOrDefault(c => c.IsIdentity);
            if (po == null)
            {
                // Placeholder numbers are each column's position in ListColumns, as in the loop
                // below. For example, originals at positions 0 and 2 with a null at 1 give
                // 'A=:value0 and B is null and C=:value2' and two parameters.
                command.CommandText = command_prix_str + string.Join(" and ", tableScheme.ListColumns.Where(c => c.Att_IsInDataBase).Select(c => c.Att_DataSourceColumnName + (entity.GetDefaultValue(c.Att_Column) == null ? " is null" : "=:value" + tableScheme.ListColumns.IndexOf(c))));
                // Parameters bind by position, so only the compared columns get one, in order.
                for (int i = 0; i < tableScheme.ListColumns.Count; i++)
                    if (tableScheme.ListColumns[i].Att_IsInDataBase && entity.GetDefaultValue(tableScheme.ListColumns[i].Att_Column) != null)
                        command.Parameters.Add(GetParameter("@value" + i, entity.GetDefaultValue(tableScheme.ListColumns[i].Att_Column), tableScheme.ListColumns[i] as DataColumnAttirbute));
            }
            else
            {
                command.CommandText = command_prix_str + $"{po.Att_DataSourceColumnName}=:value";
                // The identity column is looked up again here, so the value and type come from the
                // same column as po.
                command.Parameters.Add(GetParameter("value", entity.GetDefaultValue(tableScheme.ListColumns.Select(c => c as DataColumnAttirbute).FirstOrDefault(c => c.IsIdentity).Att_Column), tableScheme.ListColumns.Select(c => c as DataColumnAttirbute).FirstOrDefault(c => c.IsIdentity)));
            }
            try
            {
                this.DC.WriteLog(command.CommandText, isShowTime: this.DC.IsDebug);
                command.ExecuteNonQuery();
                // The entity is marked Deleted only after the statement runs without error. A
                // failure is logged and rethrown.
                entity.SetStatu(EEntityStatus.Deleted);
                this.DC.WriteLog(command.CommandText + "完成", isShowTime: this.DC.IsDebug);
            }
            catch (Exception ex)
            {
                this.DC.WriteLog(command.CommandText + ex.Message, isEx: true);
                throw;
            }
        }
        /// <summary>
        /// Reloading an entity is not available for Oracle; this always throws.
        /// </summary>
        public void Reload<T>(T _entity, IDbCommand command)
        {
            throw new NotSupportedException();

        }
        /// <summary>
        /// Clearing a table is not available for Oracle; this always throws.
        /// </summary>
        public void Clear<T>(IDbCommand command)
        {
            throw new NotSupportedException();
        }
        #region 数据库操作
        /// <summary>
        /// Backup, restore, connection switching, and database creation or removal are not offered
        /// for Oracle. Each of these throws NotSupportedException.
        /// </summary>
        public bool Backup(string saveFile)
        {
            throw new NotSupportedException();
        }
        public bool Revert(string backFilePath, string newDataBase = "", string s_DataSourcePath = "", string s_DataSourceLogPath = "")
        {
            throw new NotSupportedException();
        }
        public string ConnectionChange(string connectionString, string newDataBaseName)
        {
            throw new NotSupportedException();
        }
        public void CreateDataBase(string fileName = null, string logFileName = null)
        {
            throw new NotSupportedException();
        }
        public void DropDataBase()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Resizing does nothing for Oracle and returns at once.
        /// </summary>
        public void ResizeDataBase()
        {
         
        }
        #endregion

        /// <summary>
        /// Always throws. Oracle column SQL is produced by GetColumnSql instead.
        /// </summary>
        public string GetColumnTypeSql(DataColumnAttirbute column)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Finds the provider enum value whose name equals the given type name without case and
        /// converts it through DataTypeCover. An unmatched name falls back to the enum's default
        /// value, because FirstOrDefault returns it when nothing matches.
        /// </summary>
        public DbType GetDBType(string DBTypeInDB)
        {
            return DataTypeCover.ToDbType(ClassLibrary.EnumEx.GetValues<OracleDbType>().FirstOrDefault(c => c.ToString().ToLower() == DBTypeInDB.ToLower()));
        }

        /// <summary>
        /// Reading view columns is not available for Oracle; this always throws.
        /// </summary>
        public List<Dictionary<string, object>> GetViewColumns(string ViewName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Listing views is not available for Oracle; this always throws.
        /// </summary>
        public string[] GetViews()
        {
            throw new NotSupportedException();
        }
    }
}
