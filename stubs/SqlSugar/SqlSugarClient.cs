// Stands in for SqlSugar, which no package registry here serves: the client hands its work on to
// the ADO.NET provider of the configured DbType.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;

namespace SqlSugar
{
    public interface ISqlSugarClient : IDisposable
    {
        AdoProvider Ado { get; }
        ConnectionConfig CurrentConnectionConfig { get; set; }
        DbMaintenanceProvider DbMaintenance { get; }
        void Open();
        void Close();
        ISugarQueryable<T> Queryable<T>() where T : class, new();
        IDeleteable<T> Deleteable<T>() where T : class, new();
        IUpdateable<T> Updateable<T>() where T : class, new();
    }

    public interface ISugarQueryable<T>
    {
        /// <summary>Reads one page of T's rows; pageIndex starts at 1.</summary>
        List<T> ToPageList(int pageIndex, int pageSize, ref int totalNumber);
    }

    public class SqlSugarClient : ISqlSugarClient
    {
        public SqlSugarClient(ConnectionConfig config)
        {
            CurrentConnectionConfig = config;
            Ado = new AdoProvider(this);
            DbMaintenance = new DbMaintenanceProvider(Ado);
        }

        public AdoProvider Ado { get; }
        public ConnectionConfig CurrentConnectionConfig { get; set; }
        public DbMaintenanceProvider DbMaintenance { get; }

        public void Open()
        {
            if (Ado.Connection.State != ConnectionState.Open)
            {
                Ado.Connection.Open();
            }
        }

        public void Close() => Ado.Close();

        /// <summary>Disposes the connection; the next use of Ado.Connection makes a new one.</summary>
        public void Dispose() => Ado.Close(true);

        public ISugarQueryable<T> Queryable<T>() where T : class, new() => new SugarQueryable<T>(Ado);
        /// <summary>
        /// Both return an object with no members in this stub, unlike SqlSugar, whose deleteable
        /// and updateable build DELETE and UPDATE statements that ExecuteCommand runs.
        /// </summary>
        public IDeleteable<T> Deleteable<T>() where T : class, new() => new Operation<T>();
        public IUpdateable<T> Updateable<T>() where T : class, new() => new Operation<T>();

        private class Operation<T> : IDeleteable<T>, IUpdateable<T> { }
    }

    public class AdoProvider
    {
        private readonly SqlSugarClient client;
        private DbConnection connection;

        internal AdoProvider(SqlSugarClient client)
        {
            this.client = client;
        }

        public ISqlSugarClient Context => client;

        /// <summary>The provider's own connection for the configured DbType.</summary>
        public IDbConnection Connection => connection ??= Create(client.CurrentConnectionConfig);

        internal DbType DbType => client.CurrentConnectionConfig.DbType;

        internal void Close(bool dispose = false)
        {
            connection?.Close();
            if (dispose)
            {
                connection?.Dispose();
                connection = null;
            }
        }

        private static DbConnection Create(ConnectionConfig config)
        {
            switch (config.DbType)
            {
                case DbType.MySql:
                    // Procedure bodies the library creates use @user variables.
                    return new MySqlConnector.MySqlConnection(new MySqlConnector.MySqlConnectionStringBuilder(config.ConnectionString) { AllowUserVariables = true }.ConnectionString);
                case DbType.SqlServer:
                    return new Microsoft.Data.SqlClient.SqlConnection(config.ConnectionString);
                case DbType.Sqlite:
                    return new Microsoft.Data.Sqlite.SqliteConnection(config.ConnectionString);
                case DbType.Oracle:
                    return new Oracle.ManagedDataAccess.Client.OracleConnection(config.ConnectionString);
                case DbType.PostgreSQL:
                    return new Npgsql.NpgsqlConnection(config.ConnectionString);
                default:
                    throw new NotSupportedException(config.DbType.ToString());
            }
        }

        /// <summary>Runs sql, whose values stand as @p0, @p1..., and returns every row's values.</summary>
        internal List<object[]> Query(string sql, params object[] values)
        {
            bool wasClosed = Connection.State != ConnectionState.Open;
            if (wasClosed)
            {
                Connection.Open();
            }
            try
            {
                using (IDbCommand command = Connection.CreateCommand())
                {
                    string prefix = DbType == DbType.Oracle ? ":" : "@";
                    command.CommandText = sql.Replace("@p", prefix + "p");
                    for (int i = 0; i < values.Length; i++)
                    {
                        IDbDataParameter parameter = command.CreateParameter();
                        parameter.ParameterName = prefix + "p" + i;
                        parameter.Value = values[i] ?? DBNull.Value;
                        command.Parameters.Add(parameter);
                    }
                    var rows = new List<object[]>();
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            reader.GetValues(row);
                            rows.Add(row.Select(v => v == DBNull.Value ? null : v).ToArray());
                        }
                    }
                    return rows;
                }
            }
            finally
            {
                if (wasClosed)
                {
                    Connection.Close();
                }
            }
        }
    }

    /// <summary>Reads the engine's catalogue.</summary>
    public class DbMaintenanceProvider
    {
        private readonly AdoProvider ado;

        internal DbMaintenanceProvider(AdoProvider ado)
        {
            this.ado = ado;
        }

        public List<DbTableInfo> GetTableInfoList()
        {
            string sql;
            switch (ado.DbType)
            {
                case DbType.Sqlite:
                    sql = "select name, null from sqlite_master where type='table' and name not like 'sqlite_%' order by name";
                    break;
                case DbType.MySql:
                    sql = "select TABLE_NAME, TABLE_COMMENT from information_schema.TABLES where TABLE_SCHEMA=database() and TABLE_TYPE='BASE TABLE' order by TABLE_NAME";
                    break;
                case DbType.PostgreSQL:
                    sql = "select table_name, obj_description((quote_ident(table_schema)||'.'||quote_ident(table_name))::regclass) from information_schema.tables where table_schema=current_schema() and table_type='BASE TABLE' order by table_name";
                    break;
                case DbType.SqlServer:
                    sql = "select t.name, cast(p.value as nvarchar(4000)) from sys.tables t left join sys.extended_properties p on p.major_id=t.object_id and p.minor_id=0 and p.name='MS_Description' order by t.name";
                    break;
                default:
                    sql = "select t.table_name, c.comments from user_tables t left join user_tab_comments c on c.table_name=t.table_name order by t.table_name";
                    break;
            }
            return ado.Query(sql).Select(r => new DbTableInfo { Name = r[0] as string, Description = r[1] as string, DbObjectType = DbObjectType.Table }).ToList();
        }

        public List<DbColumnInfo> GetColumnInfosByTableName(string tableName)
        {
            string sql;
            switch (ado.DbType)
            {
                case DbType.Sqlite:
                    sql = "select name, type from pragma_table_info(@p0)";
                    break;
                case DbType.MySql:
                    sql = "select COLUMN_NAME, DATA_TYPE from information_schema.COLUMNS where TABLE_SCHEMA=database() and TABLE_NAME=@p0 order by ORDINAL_POSITION";
                    break;
                case DbType.PostgreSQL:
                    sql = "select column_name, data_type from information_schema.columns where table_schema=current_schema() and table_name=@p0 order by ordinal_position";
                    break;
                case DbType.SqlServer:
                    sql = "select COLUMN_NAME, DATA_TYPE from INFORMATION_SCHEMA.COLUMNS where TABLE_NAME=@p0 order by ORDINAL_POSITION";
                    break;
                default:
                    sql = "select column_name, data_type from user_tab_columns where table_name=@p0 order by column_id";
                    break;
            }
            return ado.Query(sql, tableName).Select(r => new DbColumnInfo { DbColumnName = r[0] as string, DataType = r[1] as string }).ToList();
        }
    }

    /// <summary>Reads T's rows from the table named as T, each property from its column.</summary>
    internal class SugarQueryable<T> : ISugarQueryable<T> where T : class, new()
    {
        private readonly AdoProvider ado;

        internal SugarQueryable(AdoProvider ado)
        {
            this.ado = ado;
        }

        public List<T> ToPageList(int pageIndex, int pageSize, ref int totalNumber)
        {
            ConnectionConfig config = ado.Context.CurrentConnectionConfig;
            var columns = new List<KeyValuePair<PropertyInfo, string>>();
            foreach (PropertyInfo property in typeof(T).GetProperties().Where(p => p.CanWrite))
            {
                SugarColumn column = property.GetCustomAttributes<SugarColumn>(true).FirstOrDefault();
                if (column != null && column.IsIgnore)
                {
                    continue;
                }
                // The EntityColumnInfo handed to EntityService is a fresh object that is never
                // read back, so a DbColumnName or IsIgnore set there has no effect in this stub,
                // unlike SqlSugar, which maps and skips columns by them.
                config.ConfigureExternalServices?.EntityService?.Invoke(property, new EntityColumnInfo { EntityName = typeof(T).Name, IsPrimarykey = column != null && column.IsPrimaryKey });
                columns.Add(new KeyValuePair<PropertyInfo, string>(property, string.IsNullOrWhiteSpace(column?.ColumnName) ? property.Name : column.ColumnName));
            }
            // The table name is always the class name here, whereas SqlSugar takes the name from a
            // SugarTable attribute or from EntityNameService when one is set.
            string from = " from " + typeof(T).Name;
            totalNumber = Convert.ToInt32(ado.Query("select count(*)" + from)[0][0]);
            string sql = "select " + string.Join(",", columns.Select(c => c.Value)) + from;
            sql += ado.DbType == DbType.SqlServer || ado.DbType == DbType.Oracle ? " order by 1 offset @p0 rows fetch next @p1 rows only" : " limit @p1 offset @p0";
            var list = new List<T>();
            foreach (object[] row in ado.Query(sql, (Math.Max(pageIndex, 1) - 1) * pageSize, pageSize))
            {
                var item = new T();
                for (int i = 0; i < columns.Count; i++)
                {
                    if (row[i] != null)
                    {
                        Type type = Nullable.GetUnderlyingType(columns[i].Key.PropertyType) ?? columns[i].Key.PropertyType;
                        columns[i].Key.SetValue(item, type.IsEnum ? Enum.ToObject(type, row[i]) : Convert.ChangeType(row[i], type));
                    }
                }
                list.Add(item);
            }
            return list;
        }
    }
}
