/*
 * Wraps a SqlSugar connection configuration, picks a provider-specific ISource from the configured
 * DbType, and keeps a small pool of DBConn objects in List_Conn. Through that pool it runs
 * queries, paging, stored modules, entity saves and deletes, schema checks and versioned upgrade
 * steps. The constructor sets the DbType and connection string, creates the version table, calls
 * Build and then the UpdateVersion hook. A query calls OpenConn to get a free pooled connection,
 * creates a command and hands the reader to Reader, which turns each row into a column-name
 * dictionary that RowTo can map onto an entity or a scalar. CheckAllSchema runs the before-schema
 * upgrade steps, checks tables, views and modules, and then runs the after-schema steps. The main
 * state shared across these calls is _connConfig, ISource, List_Conn and IsCancelReader.
 */
using BaseLibrary.CDataContext.CAttribute;
using BaseLibrary.CDataContext.CSource;
using BaseLibrary.CDataContext.ConnectionSetting;
using BaseLibrary.ClassLibrary;
using BaseLibrary.ClassLibrary.EAFLog;
using MySqlConnector;
using Npgsql;
using Oracle.ManagedDataAccess.Client;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using DbType = SqlSugar.DbType;

namespace BaseLibrary.CDataContext
{
    /// <summary>
    /// Subclasses declare public fields of table, view and module types. Build, Save and
    /// CheckAllSchema find those fields by reflection over GetType().GetFields(), so only public
    /// fields take part in binding, saving and schema checks.
    /// </summary>
    public class DataContext : IDisposable
    {
        #region 成员变量声明
        /// <summary>
        /// Backing store for connConfig. The connConfig getter creates it on first read, and Build
        /// and OpenConn read it directly.
        /// </summary>
        private ConnectionConfig _connConfig;
        /// <summary>更新成功时触发此事件</summary>
        public Action<int> OnUpdatedDataVersion;
        #endregion

        #region 属性声明

        /// <summary>获取或设置更新数据最大版本的时间戳文本文件路径，当不存在时默认为程序执行目录下的local_set目录</summary>
        public string Local_Set_Path
        {
            get
            {
                // When the path is null or whitespace, the getter builds the default from the
                // application base directory and stores it, so later reads return the same string.
                if (string.IsNullOrWhiteSpace(local_Set__Path))
                {
                    local_Set__Path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "local_set");
                }
                return local_Set__Path;
            }
            set
            {
                // Every assignment, even of the same value, also empties dic_Schema.
                local_Set__Path = value;
                dic_Schema.Clear();
            }
        }
        private string local_Set__Path;
        /// <summary>
        /// Build assigns this to the provider object for MySql, Oracle, Sqlite, SqlServer or
        /// PostgreSQL. For any other DbType it stays as it was, which is null on a new instance.
        /// Schema, save, delete, backup and restore calls all delegate to it.
        /// </summary>
        internal CSource.ISource ISource;

        /// <summary>是否为调试模式，修改属性默认值为true，调试模式执行导数据时记录sql日志</summary>
        [DefaultValue(true)]
        public bool IsDebug { get; set; } = true;
        /// <summary>Log记录日志</summary>
        public ClassLibrary.EAFLog.Log Log { get; set; }
        
        /// <summary>返回连接数据库对象，如果连接设置为空则返回默认</summary>
        public ISqlSugarClient Conn
        {
            get
            {
                // Each read builds a new SqlSugarClient from the shared connConfig. It is not
                // pooled; OpenConn stores the client it gets from here inside a new DBConn.
                return new SqlSugarClient(connConfig);
            }
            set
            {
                // Assigning null resets the config to DbType.Custom with no connection string, so
                // OpenConn returns null until a real provider is set again.
                if (value == null)
                {
                    connConfig.DbType = SqlSugar.DbType.Custom;
                    connConfig.ConnectionString = null;
                    return;
                }
                // Only the DbType and connection string are copied from the given client. Its
                // other configuration settings are not carried over into connConfig.
                connConfig.DbType = value.Ado.Context.CurrentConnectionConfig.DbType;
                connConfig.ConnectionString = value.Ado.Context.CurrentConnectionConfig.ConnectionString;
            }
        }
        /// <summary>当前数据库连接字符串</summary>
        public string ConnectionString { get; set; }
        /// <summary>取消数据阅读处理</summary>
        public bool IsCancelReader { get; set; }


        /// <summary>
        /// Every assignment, including the lazy default made in the getter, goes through the
        /// setter. That way auto-close and the column-type mapping hook are always installed on the
        /// config.
        /// </summary>
        public ConnectionConfig connConfig
        {
            get
            {
                if (this._connConfig == null)
                {
                    // This assigns the property, not the field, so the setter below runs and
                    // configures the new empty config.
                    connConfig = new ConnectionConfig();
                }
                return this._connConfig;
            }
            set
            {
                this._connConfig = value;
                // SqlSugar closes the connection after each operation when this is set.
                this._connConfig.IsAutoCloseConnection = true;
                // SqlSugar calls EntityService for each mapped property, passing the property info
                // (c) and the column metadata (p). The hook decides the column's nullability and
                // its DataType for the current DbType.
                _connConfig.ConfigureExternalServices = new ConfigureExternalServices
                {
                    EntityService = (c, p) =>
                    {
                        // c: 当前属性的.NET 类型信息
                        // p: 要映射到的数据库列的元数据，如列名、类型、长度等
                        if (!p.IsPrimarykey && new NullabilityInfoContext().Create(c).WriteState == NullabilityState.Nullable)
                        {
                            p.IsNullable = true;//将所有可空类型列都设为可空
                        }
                        // SqlSugar's own metadata entities keep SqlSugar's default column types,
                        // so the mapping below is skipped for them.
                        if (p.EntityName == "DbTableInfo" || p.EntityName == "DbColumnInfo" || p.EntityName == "DbViewInfo")
                        {
                            return;
                        }
                        // Passing true includes inherited attributes, so attributes declared on a
                        // base property still count.
                        object[] attrs = c.GetCustomAttributes(true /*包含继承的attr*/);
                        //如果有自定义属性则采用自定义属性
                        bool _isDataColumnAttribute = false;
                        // If any DataColumnAttirbute is present while p.DataType is already set,
                        // the hook returns at once. In that case neither the SugarColumn pass nor
                        // the default pass below runs.
                        foreach (var dc in attrs.Where(dc => dc is DataColumnAttirbute))
                        {
                            if (!string.IsNullOrWhiteSpace(p.DataType))
                            {
                                return;
                            }

                            // The conversion uses connConfig.DbType as it is when SqlSugar maps
                            // the entity, not as it was when this hook was installed.
                            p.DataType = (dc as DataColumnAttirbute).ToDataType(connConfig.DbType, c.PropertyType);
                            _isDataColumnAttribute = true;
                        }
                        //再判定是否有SqlSugar属性
                        foreach (SugarColumn dd in attrs.Where(dd => !(dd is DataColumnAttirbute) && dd is SugarColumn))
                        {
                            // A SugarColumn attribute is copied into a DataColumnAttirbute with
                            // CPublic.Copy so the same ToDataType conversion can be used. Because
                            // this loop runs after the one above, a property carrying both kinds
                            // of attribute ends up with the type from the SugarColumn pass.
                            DataColumnAttirbute conf = new DataColumnAttirbute();
                            CPublic.Copy(dd, conf);
                            p.DataType = conf.ToDataType(connConfig.DbType, c.PropertyType);
                            _isDataColumnAttribute = true;
                        }

                        //如果没有自定义属性也没有Sqlsugar则采用默认属性
                        if (!_isDataColumnAttribute)
                        {
                            // Properties with neither attribute get the type that a default
                            // DataColumnAttirbute gives for the property's .NET type.
                            p.DataType = new CAttribute.DataColumnAttirbute().ToDataType(connConfig.DbType, c.PropertyType);
                        }
                    }
                };
            }
        }
        #endregion

        #region 数据对象

        /// <summary>获取或设置数据库版本数据字典</summary>
        internal Dictionary<string, CAttribute.DataTableViewBaseAttribute> dic_Schema = new Dictionary<string, CAttribute.DataTableViewBaseAttribute>();

        /// <summary>设置或获取最大连接数,默认为10</summary>
        public int MaxConnCount { get; set; } = 10;
        /// <summary>建立的连接集合</summary>
        internal List<DBConn> List_Conn = new List<DBConn>();
        /// <summary>
        /// Ticks every 1000 ms once OpenConn starts it. Each tick prunes the pool through
        /// CheckConn, and the callback stops the timer when the pool is empty.
        /// </summary>
        private readonly CTimer timer_ListenConnection = new CTimer() { Interval = 1000 };
        /// <summary>OpenConn的等待与取得连接在同一把锁内, 并发打开时不超过MaxConnCount</summary>
        private readonly object lock_OpenConn = new object();
        /// <summary>模块执行管理器</summary>
        public ModulePager ModulePager = new ModulePager();
        /// <summary>获取更新sql集合，其中key为数据库版本，系统会根据版本号大小自动判定执行顺序</summary>
        public Dictionary<int, VersionSql> List_Update_Sql = new Dictionary<int, VersionSql>();
        /// <summary>数据库版本管理表对象</summary>
        public CTable<DataSource_Version> DataSource_Version;
        #endregion

        #region 创建对象

        /// <summary>
        /// 初始化数据库访问对象
        /// </summary>
        public DataContext()
            : this(DbType.Custom, null)
        {

        }
        /// <summary>
        /// 初始化数据库访问对象
        /// </summary>
        /// <param name="config">连接配置对象</param>
        public DataContext(ConnectionConfig config)
            : this(config.DbType, config.ConnectionString)
        {

        }
        /// <summary>
        /// 初始化数据库访问对象
        /// </summary>
        /// <param name="provider">数据库类型枚举</param>
        /// <param name="connectionString">连接字符串</param>
        public DataContext(DbType provider, String connectionString)
        {
            // The provider and connection string are set before Build because Build chooses the
            // ISource from _connConfig.DbType.
            this.connConfig.DbType = provider;
            this.connConfig.ConnectionString = connectionString;
            // DataSource_Version is created before Build. Build's field scan reads the value of
            // each matching public field and calls a method on it.
            DataSource_Version = new CTable<DataSource_Version>() { DC = this };
            Build();
            // This virtual hook runs from the base constructor. An override runs after the derived
            // class's field initializers but before the derived constructor body.
            UpdateVersion();
        }

        /// <summary>
        /// 通过数据库配置对象及创建对象
        /// </summary>
        /// <param name="conn"></param>
        public DataContext(Conn conn)
            : this(conn.Provider, conn.Connection)
        {

        }
        #endregion

        #region 内部方法


        /// <summary>
        /// Selects the ISource for the current DbType and then binds table and view fields to this
        /// context. It is called on every OpenConn and ConnTest, so the ISource follows later
        /// DbType changes.
        /// </summary>
        private void Build()
        {
            // The switch reads the field directly; the constructor has already created it through
            // the connConfig getter. DbType.Custom and other unlisted types match no case, so
            // ISource keeps its previous value.
            switch (_connConfig.DbType)
            {


                case DbType.MySql:
                    // When the ISource is already of the right provider type, Build returns early
                    // and the field binding below is skipped. Fields are therefore rebound only
                    // when a new ISource is created, or when the DbType matches no case.
                    if (ISource is SourceByMySql)
                    {
                        return;
                    }
                    ISource = new SourceByMySql() { DC = this };
                  
                    break;
                   
                case DbType.Oracle:
                  
                    if (ISource is SourceByOracle)
                    {
                        return;
                    }

                    ISource = new SourceByOracle() { DC = this };
                    break;
                case DbType.Sqlite:
                    if (ISource is SourceBySQLite)
                    {
                        return;
                    }
                    ISource = new SourceBySQLite() { DC = this };
                    break;
                case DbType.SqlServer:
                    if (ISource is SourceBySqlServer)
                    {
                        return;
                    }
                    ISource = new SourceBySqlServer() { DC = this };
                    break;
                case DbType.PostgreSQL:
                  
                    if (ISource is SourceByPostgreSql)
                    {
                        return;
                    }
                    ISource = new SourceByPostgreSql() { DC = this };
                    break;

            }
            // Finds public fields whose type implements ITable or IView and calls their
            // SetDataContext method by name. A field whose value is null at this point makes the
            // GetType call throw.
            foreach (FieldInfo f in GetType().GetFields().Where(c => c.FieldType.GetInterface(typeof(ITable).FullName) != null || c.FieldType.GetInterface(typeof(IView).FullName) != null).ToArray())
            {
                object ob = f.GetValue(this);
                MethodInfo method = ob.GetType().GetMethod("SetDataContext");
                method.Invoke(ob, new DataContext[] { this });
            }
        }


        #endregion

        #region 公共方法

        /// <summary>释放资源</summary>
        public void Dispose()
        {
            // Locking List_Conn keeps CheckConn and OpenConn from changing the pool while each
            // connection is disposed and removed from the front.
            lock (List_Conn)
            {
                while (List_Conn.Count > 0)
                {
                    List_Conn[0].Dispose(true);
                    List_Conn.RemoveAt(0);
                }
            }
            // The pool is emptied before the timer is disposed.
            timer_ListenConnection.Dispose();
        }


        /// <summary>
        /// 删除数据库
        /// </summary>
        public void DropDataBase()
        {
            ISource.DropDataBase();
        }

        /// <summary>获取指定表名数据表结构</summary>
        public CSYS_TableColumn[] GetColumns(string tableName, string schemaName = null)
        {
            // The table name is passed by name and the schema by position. Both forward straight
            // to the provider.
            return ISource.GetColumns(tableName: tableName, schemaName);
        }
        /// <summary>获取当前数据库所有表集合(不包括视图)</summary>
        public CSYS_Table[] GetTables()
        {
            return ISource.GetTables();
        }
        /// <summary>获取当前数据库所有触发器集合</summary>
        public CSYS_TRIGGER[] GetTriggers()
        {
            return ISource.GetTrigger();
        }

        #endregion

        #region 私有方法


        /// <summary> 读取数据阅读器中的全部记录 </summary>
        /// <param name="reader"> 数据阅读器 </param>
        /// <returns> 列名+列值的字典集合 </returns>
        internal List<Dictionary<string, object>> GetList(IDataReader reader)
        {
            // Collects every row that Reader produces. Reader closes the reader when it finishes,
            // and an empty result gives an empty list.
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            Reader(
                (Dictionary<string, object> entity_value) =>
                {
                    list.Add(entity_value);
                }, reader);
            return list;
        }

        /// <summary>
        /// 读取数据阅读器中的全部记录
        /// </summary>
        /// <typeparam name="T">根据数据库上下文访问对象自动映射对象</typeparam>
        /// <param name="reader">数据阅读器</param>
        /// <returns></returns>
        internal List<T> GetList<T>(IDataReader reader)
        {
            // Same as the dictionary version, but each row first goes through RowTo<T>.
            List<T> list = new List<T>();
            Reader<T>(
                (T entity) =>
                {
                    list.Add(entity);
                }, reader);
            return list;
        }
        /// <summary>
        /// 执行sql返回数据库dataReader
        /// </summary>
        /// <param name="sql">sql脚本语句</param>
        /// <param name="parm">参数数组，顺序与格式化中数字序号对应</param>
        /// <returns>返回数据集合列名+列值的字典</returns>
        public List<Dictionary<string, object>> GetList(string sql, params object[] parm)
        {
            WriteLog(sql, MsgType.调试信息, IsDebug);
            // OpenConn returns null when there is no connection string or the DbType is Custom.
            // This overload then returns an empty list instead of throwing.
            using (DBConn conn = OpenConn()/* 打开链接 */)
            {
                if (conn == null)
                {
                    return new List<Dictionary<string, object>>();
                }
                WriteLog(sql, MsgType.调试信息, IsDebug);
                // CreateCommand on DBConn builds the command from the sql text and the parm
                // values.
                using (IDbCommand cmd = conn.CreateCommand(sql, parm))
                {
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        List<Dictionary<string, object>> list_Entity = GetList(reader);
                        return list_Entity;
                    }
                }
            }
        }

        /// <summary>执行sql返回数据库dataReader</summary>
        /// <param name="sql">sql脚本语句</param>
        /// <returns>返回数据集合</returns>
        /// <param name="parm">参数数组</param>
        public List<T> GetList<T>(string sql, params object[] parm)
        {
            // On failure, WriteLog with MsgType.异常 and the default canIgnore of false throws a new
            // Exception. Its message is the error text followed by the sql, and it replaces the
            // original exception.
            try
            {
                WriteLog(sql, MsgType.调试信息, IsDebug);
                using (DBConn conn = OpenConn()/* 打开链接 */)
                {
                    if (conn == null)
                    {
                        // As in the dictionary overload, having no usable connection configuration
                        // gives an empty list.
                        return new List<T>();
                    }
                    using (IDbCommand cmd = conn.CreateCommand(sql, parm))
                    {
                        using (IDataReader reader = cmd.ExecuteReader())
                        {
                            return GetList<T>(reader);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                WriteLog(e.Message + "：" + sql, MsgType.异常, true);
                return new List<T>();

            }

        }

        /// <summary>
        /// 执行模块返回结果
        /// </summary>
        /// <param name="module">存储模块名 </param>
        /// <returns>返回数据集合</returns>
        public List<Dictionary<string, object>> GetListByModule(CSqlModule module)
        {
            // Runs a stored procedure described by the module's schema. It returns the rows the
            // procedure produces and copies output parameter values back into the module's
            // properties.
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            using (DBConn conn = OpenConn())
            {
                if (conn == null)
                {
                    // Unlike GetList, having no connection is an error here.
                    throw new Exception("数据库连接失败");
                }
                // The command is created on the ADO.NET connection behind the pooled SqlSugar
                // client.
                using (IDbCommand cmd = conn.Conn.Ado.Connection.CreateCommand())
                {
                    // The module gets the current provider before its schema is read.
                    module.Provider = _connConfig.DbType;
                    // In ADO.NET a CommandTimeout of 0 means the command waits without a time
                    // limit.
                    cmd.CommandTimeout = 0;
                    var schema = module.GetSchema();
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.CommandText = schema.Att_Name;

                    Type obj_type = module.GetType();


                    Dictionary<string, string> dic_Param = new Dictionary<string, string>();
                    //处理输入及输入输出参数
                    foreach (var param in schema.List_Param)
                    {
                        IDbDataParameter parm = cmd.CreateParameter();
                        if (param.Att_Direction == ParameterDirection.Input || param.Att_Direction == ParameterDirection.InputOutput)
                        {
                            // Input and InputOutput values come from the module property with the
                            // same name as the parameter, found by reflection. Output-only
                            // parameters start without a value.
                            parm.Value = obj_type.GetProperty(param.Att_Name).GetValue(module);
                        }
                        // The schema's default value is used only when the property value is null.
                        if (parm.Value == null && param.Att_DefultValue != null)
                        {
                            parm.Value = param.Att_DefultValue;
                        }
                        parm.DbType = param.Att_DataType;
                        // Oracle parameters keep the plain name and also get an OracleDbType.
                        // Other providers get an "@" prefix. For a parameter named PageIndex, the
                        // name becomes "PageIndex" on Oracle and "@PageIndex" elsewhere.
                        if (_connConfig.DbType == DbType.Oracle)
                        {
                            parm.ParameterName = param.Att_Name;
                            (parm as OracleParameter).OracleDbType = param.Att_DataType_Oracle;
                        }
                        else
                        {
                            parm.ParameterName = "@" + param.Att_Name;
                        }

                        //处理参数名称
                        parm.Direction = param.Att_Direction;
                        parm.Size = param.Att_DataLength;
                        cmd.Parameters.Add(parm);
                        // Maps each property name to the parameter name actually used, so output
                        // values can be looked up by property name after execution.
                        dic_Param.Add(param.Att_Name, parm.ParameterName);
                    }
                    WriteLog(cmd.CommandText, MsgType.调试信息, IsDebug);
                    try
                    {
                        using (IDataReader reader = cmd.ExecuteReader())
                        {
                            list = GetList(reader);

                        }
                    }
                    catch (System.Exception ex)
                    {
                        // WriteLog with canIgnore false throws here, so a failure while reading
                        // leaves the method before any output parameters are copied back.
                        WriteLog(cmd.CommandText, ex.Message, MsgType.异常, true);

                    }

                    try
                    {
                        // Output values are read only after the reader has been disposed, which is
                        // when ADO.NET providers fill output parameters. RefCursor parameters are
                        // skipped because their rows have already come through the reader.
                        foreach (var param in schema.List_Param.Where(c => c.Att_Direction == ParameterDirection.Output || c.Att_Direction == ParameterDirection.InputOutput).ToArray())
                        {
                            if (param.Att_DataType_Oracle == OracleDbType.RefCursor)
                            {
                                continue;
                            }
                            try
                            {
                                PropertyInfo property = obj_type.GetProperty(param.Att_Name);
                                object ob = (cmd.Parameters[dic_Param[param.Att_Name]] as IDataParameter).Value;
                                // ValueFormat turns DBNull into null and unwraps Oracle provider
                                // types into plain .NET values before conversion.
                                ob = ValueFormat(ob);

                                // The parameter's DbType is turned into a .NET type, and that
                                // type's name is parsed as a TypeCode. For example, DbType.Int32
                                // becomes Int32, and the value goes through ToInt. Codes not
                                // listed here leave the value as it came back.
                                switch (DataTypeCover.ToType(param.Att_DataType).Name.GetValue<TypeCode>())
                                {
                                    case TypeCode.Int32:
                                        ob = ob.ToInt();
                                        break;
                                    case TypeCode.Boolean:
                                        ob = ob.ToBool();
                                        break;
                                    case TypeCode.Int16:
                                        ob = ob.ToInt16();
                                        break;
                                    case TypeCode.Int64:
                                        ob = ob.ToInt64();
                                        break;
                                    case TypeCode.Byte:
                                        ob = ob.ToByte();
                                        break;
                                    case TypeCode.DateTime:
                                        ob = ob.ToDateTime();
                                        break;
                                    case TypeCode.Char:
                                    case TypeCode.SByte:
                                    case TypeCode.UInt16:
                                    case TypeCode.UInt32:
                                        break;
                                    default:
                                        break;
                                }
                                property.SetValue(module, ob);

                            }
                            catch (Exception ex)
                            {
                                // WriteLog(ex, false) throws. The exception therefore leaves this
                                // handler before the next line runs and reaches the outer catch,
                                // which logs again and throws.
                                WriteLog(ex, false);
                                WriteLog("GetListByModule:" + ex.Message, MsgType.异常, true);
                                continue;

                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        WriteLog(cmd.CommandText, ex.Message, MsgType.异常, true);

                    }

                }
            }
            return list;

        }

        /// <summary>执行模块返回结果</summary>
        /// <param name="module">当前模块对象</param>
        public List<T> GetListByModule<T>(CSqlModule module)
        {
            // Runs the module once and maps each returned dictionary with RowTo<T>.
            List<T> list = new List<T>();
            foreach (var n in GetListByModule(module))
            {
                list.Add(RowTo<T>(n));
            }
            return list;
        }


        /// <summary>
        /// Creates the module through its parameterless constructor and calls its GetSchema method.
        /// The lookup asks only for non-public instance methods, so a public GetSchema would not be
        /// found.
        /// </summary>
        internal SqlModuleAttribute GetModuleSchema(Type module_type)
        {
            object obj_entity = Assembly.GetAssembly(module_type).
                    CreateInstance(module_type.FullName);
            MethodInfo method = module_type.GetMethod("GetSchema",
                        BindingFlags.NonPublic
                        | BindingFlags.Instance);
            SqlModuleAttribute schema = method.Invoke(obj_entity, null) as SqlModuleAttribute;
            return schema;
        }
        /// <summary>
        /// 根据列设置获取列值
        /// </summary>
        /// <param name="parameterName">参数名称</param>
        /// <param name="value">参数值</param>
        /// <param name="column">列设置</param>
        /// <returns></returns>
        public IDbDataParameter GetParameter(string parameterName, object value, DataColumnAttirbute column)
        {
            // ISource builds the parameter from the column setting, so its type follows the
            // current provider.
            return ISource.GetParameter(parameterName, value, column);
        }

        /// <summary>
        /// 根据列设置获取列值
        /// </summary>
        /// <param name="index">索引值</param>
        /// <param name="value">参数值</param>
        /// <param name="column">列设置</param>
        /// <returns></returns>
        public IDbDataParameter GetParameter(int index, object value, DataColumnAttirbute column)
        {
            return ISource.GetParameter(index, value, column);
        }


        /// <summary>
        /// Builds a throwaway instance of the type so its schema can be read. The instance is cast
        /// to Base.Entity and given this context before GetSchema is called.
        /// </summary>
        internal CAttribute.DataTableViewBaseAttribute GetSchema(Type table_type)
        {
            object ins = Assembly.GetAssembly(table_type).
                   CreateInstance(table_type.FullName);

            (ins as Base.Entity).DC = this;
            // The lookup uses GetMethod with no flags, so it finds only a public GetSchema, unlike
            // GetModuleSchema.
            MethodInfo method = table_type.GetMethod("GetSchema");
            CAttribute.DataTableViewBaseAttribute schema = method.Invoke(ins, null) as CAttribute.DataTableViewBaseAttribute;
            return schema;
        }

        /// <summary>获取指定表名数据表列设置对象数组</summary>
        /// <param name="tableName">表名</param>
        /// <param name="schemaName">架构名</param>
        public CAttribute.DataColumnAttirbute[] GetTableColumnsAttribute(string tableName, string schemaName = null)
        {
            // A null column list from the provider is passed on as null rather than as an empty
            // array.
            var tbColums = GetTableColumns(tableName, schemaName);
            if (tbColums == null)
            {
                return null;
            }
            return tbColums.Select(c => SYSTableColums_ToAttribute(c)).ToArray();
        }

        /// <summary>获取指定表名数据表结构</summary>
        public CSYS_TableColumn[] GetTableColumns(string tableName, string schemaName = null)
        {
            return ISource.GetColumns(tableName: tableName, schemaName: schemaName);
        }

        private void CheckConn()
        {
            lock (List_Conn)
            {
                // A pooled connection is removed when its ADO.NET state is not Open, or when it is
                // idle and its StartRunTime is more than a minute old. A missing StartRunTime
                // counts as DateTime.MinValue, so an idle connection that never recorded one is
                // always removed.
                List<DBConn> items = List_Conn.Where(c => c.Conn.Ado.Connection.State != ConnectionState.Open ||
                (!c.IsRunning && c.StartRunTime.GetValueOrDefault(DateTime.MinValue).AddMinutes(1) < DateTime.Now)).ToList();
                if (items != null && items.Count() > 0)
                {
                    foreach (var n in items)
                    {
                        // The Contains check skips items another path has already removed. Each
                        // selected connection is disposed either way.
                        if (List_Conn.Contains(n))
                        {
                            List_Conn.Remove(n);
                        }
                        n.Dispose(true);
                    }
                }
            }
        }

        /// <summary>打开数据库连接</summary>
        /// <returns>返回数据库连接</returns>
        public DBConn OpenConn()
        {
            // Build runs first so a DbType change made since the last call gets a matching
            // ISource.
            Build();
            DBConn conn = null;
            // A null config, a blank connection string or DbType.Custom returns null. Callers
            // decide whether that means an empty result or an exception.
            if (this._connConfig == null || string.IsNullOrWhiteSpace(this._connConfig.ConnectionString) || _connConfig.DbType == DbType.Custom)
            {
                return null;
            }

            if (this._connConfig.DbType == DbType.Sqlite)
            {
                // Sqlite sets the limit to a single connection, and the value stays at 1 on this
                // instance after this call.
                MaxConnCount = 1;
            }
            // Every call passes the pruning callback to the timer. CheckConn runs each tick, and
            // the timer stops itself when the pool becomes empty.
            timer_ListenConnection.Start(() =>
            {
                CheckConn();
                if (List_Conn.Count == 0)
                {
                    timer_ListenConnection.Stop();
                }
            });
            // The wait for a free slot and the choice of connection share one lock. Two callers
            // therefore cannot both see the same free slot and go over MaxConnCount.
            lock (lock_OpenConn)
            {
                //如果流水池满连接处于等待状态
                int count = 0;
                lock (List_Conn)
                {
                    count = List_Conn.Where(c => c.IsRunning).Count()/*找出流水池中在使用的连接数*/;

                }
                // A MaxConnCount of zero or less turns the limit off.
                if (MaxConnCount > 0)
                {
                    // Polls every 200 ms until fewer than MaxConnCount pooled connections are
                    // marked running. There is no timeout, so a caller waits as long as every slot
                    // stays busy. For example, with MaxConnCount 10 and 10 connections running, it
                    // sleeps until one is released.
                    while (count >= MaxConnCount/* 等到至少有一个未在使用的连接 */)
                    {
                        Thread.Sleep(200);
                        lock (List_Conn)
                        {
                            count = List_Conn.Where(c => c.IsRunning).Count()/*找出流水池中在使用的连接数*/;

                        }
                    }

                }
                lock (List_Conn)
                {
                    // Reuses the first idle pooled connection and reopens it if its state is not
                    // Open.
                    for (int i = 0; i < List_Conn.Count; i++)
                    {
                        /* 对流水池中每一连接判断如果为不处于使用中 则返回 */
                        if (!List_Conn[i].IsRunning/* 表示连接不在使用中 */)
                        {
                            conn = List_Conn[i];
                            try
                            {
                                if (conn.Conn.Ado.Connection.State != ConnectionState.Open)
                                {
                                    conn.Conn.Open();
                                }

                                conn.IsRunning = true;
                            }
                            catch (Exception e)
                            {
                                conn.Conn.Close();
                                conn.Conn.Dispose();
                                WriteLog("打开数据库连接失败：" + e.Message, MsgType.异常, true, true);
                                List_Conn.Remove(conn);
                                // The failed connection has been removed, so the index steps back
                                // one and the loop looks at the element that moved into this slot.
                                i--;
                                conn = null;
                                continue;

                            }
                        }
                        if (conn != null)
                        {
                            break;
                        }
                    }
                }
                // When no idle connection could be reused, a new DBConn is created around a fresh
                // client from the Conn getter.
                if (conn == null)
                {
                    lock (List_Conn)
                    {
                        conn = new DBConn() { Conn = Conn };

                        try
                        {

                            conn.Conn.Open();
                            conn.IsRunning = true;
                            List_Conn.Add(conn);

                        }
                        catch (Exception e)
                        {
                            // Passing canIgnore true logs the failure without throwing, so the
                            // method returns null and callers handle it as having no connection.
                            WriteLog("打开数据库连接失败：" + e.Message, MsgType.异常, true, true);
                            conn.Conn.Dispose();
                            conn = null;
                            //移除异常连接
                            List_Conn.Remove(conn);
                        }
                    }

                }
            }
            return conn;
        }

        #region 分页方法

        /// <summary>通过模块分页方式获取数据</summary>
        /// <param name="order">排序规则</param>
        /// <param name="runSql">执行sql语句</param>
        /// <param name="pagerIndex">页面索引</param>
        /// <param name="pageSize">页面条数</param>
        public PagerBack<Dictionary<string, object>> PagerByModule(string runSql, string order, int pagerIndex = 1, int pageSize = 50)
        {
            // A new ModulePager is used on each call, so the public ModulePager field is not
            // changed. TotalCount is read after GetListByModule has copied the output parameters
            // back.
            ModulePager pager = new ModulePager();
            pager.RunSql = runSql;
            pager.PagerIndex = pagerIndex;
            pager.PagerSize = pageSize;
            pager.SearchOrderBy = order;

            var list = GetListByModule(pager).ToList();
            PagerBack<Dictionary<string, object>> back = new PagerBack<Dictionary<string, object>>()
            {
                PageIndex = pagerIndex,
                PageSize = pageSize,
                Rows = list,
                TotalCount = pager.TotalCount
            };
            return back;
        }
        /// <summary>通过模块分页方式获取数据</summary>
        /// <param name="order">排序规则</param>
        /// <param name="runSql">执行sql语句</param>
        /// <param name="pagerIndex">页面索引</param>
        /// <param name="pageSize">页面条数</param>
        public PagerBack<T> PagerByModule<T>(string runSql, string order, int pagerIndex = 1, int pageSize = 50)
        {
            // The typed version does the same thing, but each row is mapped with RowTo<T>.
            ModulePager pager = new ModulePager();
            pager.RunSql = runSql;
            pager.PagerIndex = pagerIndex;
            pager.PagerSize = pageSize;
            pager.SearchOrderBy = order;
            var list = GetListByModule<T>(pager).ToList();

            PagerBack<T> back = new PagerBack<T>()
            {
                PageIndex = pagerIndex,
                PageSize = pageSize,
                Rows = list,
                TotalCount = pager.TotalCount
            };
            return back;
        }


        /// <summary>指定条件分页(本方式可能无法支持OracleDataReader数据源)</summary>
        public PagerBack<T> Pager<T>(ISugarQueryable<T> query, int pageIndex = 1, int pageSize = 50)
        {
            int totalNumber = 0;
            // SqlSugar's ToPageList fills totalNumber with the full row count through the ref
            // argument.
            var list = query.ToPageList(pageIndex, pageSize, ref totalNumber);
            PagerBack<T> back = new PagerBack<T>()
            {
                PageIndex = pageIndex,
                PageSize = pageSize,
                Rows = list,
                TotalCount = totalNumber
            };
            return back;
        }

        /// <summary>通过实体类型分页</summary>
        public PagerBack<T> Pager<T>(int pageIndex = 1, int pageSize = 50, string where = "", string order = "", string fields = "*")
        {
            // With no order given, a default comes from the schema only when T's direct base type
            // is CEntity or CViewEnitity. Any other T passes an empty order on, and PagerSql then
            // throws.
            if (string.IsNullOrWhiteSpace(order))
            {
                var tbType = typeof(T);
                #region 取主键为排序字段
                if (tbType.BaseType == typeof(CEntity))
                {
                    DataTableViewBaseAttribute schema = this.GetSchema(tbType);
                    // An entity prefers its first identity column and falls back to its first
                    // schema column. With an identity column Id, the result is " Id asc ".
                    DataColumnAttirbute colAtt = schema.ListColumns.Select(c => c as DataColumnAttirbute).Where(c => c.IsIdentity).FirstOrDefault();
                    if (colAtt == null)
                    {
                        colAtt = schema.ListColumns[0] as DataColumnAttirbute;
                    }

                    order = string.Format(" {0} asc ", colAtt.Att_DataSourceColumnName);
                }
                else if (tbType.BaseType == typeof(CViewEnitity))
                {
                    DataTableViewBaseAttribute schema = this.GetSchema(tbType);
                    order = string.Format(" {0} asc ", schema.ListColumns[0].Att_DataSourceColumnName);
                }
                #endregion
            }

            // GetSchema needs a type that derives from Base.Entity. Its Att_Name becomes the FROM
            // target.
            string tableName = this.GetSchema(typeof(T)).Att_Name;
            where = string.IsNullOrWhiteSpace(where) ? "" : " where " + where;
            // The fields, table name and where text are placed into the SQL exactly as given.
            string runSql = "select " + fields + " from " + tableName + where;

            // An empty where is passed on because the condition is already part of runSql.
            return PagerSql<T>(pageIndex, pageSize, runSql, "", order);
        }

        /// <summary>
        /// 分页
        /// </summary>
        /// <param name="tableViewName">表名、视图名</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页面记录数</param>
        /// <param name="where">条件</param>
        /// <param name="order">排序字段</param>
        /// <param name="fields">查询字段</param>
        public PagerBack<Dictionary<string, object>> Pager(string tableViewName, int pageIndex = 1, int pageSize = 50, string where = "", string order = "", string fields = "*")
        {

            where = string.IsNullOrWhiteSpace(where) ? "" : " where " + where;
            if (pageIndex < 1)
            {
                pageIndex = 1;
            }
            if (string.IsNullOrWhiteSpace(order))
            {
                //获取第一个主键字段

                var tbs = tableViewName.Split('.');
                // A dotted name is split into schema and table. For example, "dbo.Users" gives
                // GetColumns("Users", "dbo"). A name with more than one dot uses only its first
                // part as the table name.
                var schem = tbs.Length == 2 ? this.GetColumns(tbs[1], tbs[0]) : this.GetColumns(tbs[0], null);

                // The first column with a primary key name becomes the order. If there is none,
                // all column names joined with commas are used, for example "Id,Name,Age".
                var col = schem.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c.PrimaryKeyName));
                if (col != null)
                {
                    order = col.ColumnName;
                }
                else
                {
                    order = string.Join(",", schem.Select(c => c.ColumnName).ToArray());
                }


            }
            string runSql = "select " + fields + " from " + tableViewName + where;
            return PagerSql(pageIndex, pageSize, runSql, "", order);
        }

        /// <summary>
        /// 分页
        /// </summary>
        /// <typeparam name="T">获取数据泛型对象，需配置数据源映射，默认情况映射用对象属性名</typeparam>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">页面记录数</param>
        /// <param name="sql">sql脚本</param>
        /// <param name="where">条件</param>
        /// <param name="order">排序</param>
        /// <param name="parm">sql中{n}的参数值</param>
        public PagerBack<T> PagerSql<T>(int pageIndex = 1, int pageSize = 50, string sql = "", string where = "", string order = "", params object[] parm)
        {
            PagerBack<T> back = new PagerBack<T>();
            if (string.IsNullOrWhiteSpace(order))
            {
                var tbType = typeof(T);
                #region 取主键为排序字段
                if (tbType.BaseType == typeof(CEntity))
                {
                    DataTableViewBaseAttribute schema = this.GetSchema(tbType);
                    DataColumnAttirbute colAtt = schema.ListColumns.Select(c => c as DataColumnAttirbute).Where(c => c.IsIdentity).FirstOrDefault();
                    if (colAtt == null)
                    {
                        colAtt = schema.ListColumns[0] as DataColumnAttirbute;
                    }

                    order = string.Format(" {0} asc ", colAtt.Att_DataSourceColumnName);
                }
                else if (tbType.BaseType == typeof(CViewEnitity))
                {
                    DataTableViewBaseAttribute schema = this.GetSchema(tbType);
                    order = string.Format(" {0} asc ", schema.ListColumns[0].Att_DataSourceColumnName);
                }
                #endregion
            }
            // Paging is done by the dictionary version, then each row is mapped with RowTo<T>, and
            // the page index, size and total are copied across.
            var page = PagerSql(pageIndex, pageSize, sql, where, order, parm);

            foreach (var n in page.Rows)
            {
                back.Rows.Add(RowTo<T>(n));
            }
            back.PageIndex = page.PageIndex;
            back.PageSize = page.PageSize;
            back.TotalCount = page.TotalCount;
            return back;
        }

        /// <summary>
        /// 分页
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">分页大小</param>
        /// <param name="sql">sql脚本</param>
        /// <param name="where">条件</param>
        /// <param name="order">排序名称</param>
        /// <param name="parm">sql中{n}的参数值</param>
        public PagerBack<Dictionary<string, object>> PagerSql(int pageIndex = 1, int pageSize = 50, string sql = "", string where = "", string order = "", params object[] parm)
        {

            // Wraps the caller's sql in a provider-specific paging query and counts the full
            // result with a second query.
            PagerBack<Dictionary<string, object>> back = new PagerBack<Dictionary<string, object>>();
            where = string.IsNullOrWhiteSpace(where) ? "" : " where " + where;
            sql += where;

            if (string.IsNullOrWhiteSpace(order))
            {
                // Every provider branch needs an order, including Oracle, even though the Oracle
                // branch does not put it into the SQL.
                throw new Exception("order by 不能为空！");
            }

            if (pageIndex < 1)
            {
                pageIndex = 1;
            }
            // For page 3 with size 50, the rows wanted are 101 to 150. SqlServer gets them with
            // row_number BETWEEN 101 AND 150, and Oracle with rownum<=150 inside and rn>=101
            // outside. The Oracle form uses the order of the caller's own sql. DbTypes not listed
            // leave Rows as it was created.
            switch (_connConfig.DbType)
            {
                case DbType.SqlServer:
                    back.Rows = GetList(string.Format("select * from (select *,row_number() over(order by {0}) as rownumber from ({1} ) as t) as t1 where rownumber BETWEEN {2} and {3}", order, sql, (pageIndex - 1) * pageSize + 1, pageIndex * pageSize), parm).ToList();
                    break;

                case DbType.Oracle:
                    back.Rows = GetList(string.Format("select * from (select t1.*,rownum rn from ( {0}) t1 where rownum<={1}) where rn>={2}", sql, pageIndex * pageSize, (pageIndex - 1) * pageSize + 1), parm).ToList();

                    break;

                case DbType.MySql:
                case DbType.Sqlite:
                case DbType.PostgreSQL:
                    // Page size and offset are appended as extra placeholder values after the
                    // caller's parameters. With two caller parameters, the text reads "limit {2}
                    // offset {3}" and the values are pageSize and (pageIndex-1)*pageSize. The
                    // doubled braces in the format string produce single braces.
                    back.Rows = GetList(string.Format("select * from ({0}) t order by {1} limit {{{2}}} offset {{{3}}}", sql, order, parm.Length, parm.Length + 1), parm.Concat(new object[] { pageSize, (pageIndex - 1) * pageSize }).ToArray()).ToList();
                    break;
            }


            back.PageIndex = pageIndex;
            back.PageSize = pageSize;
            // The count runs over the same filtered sql with only the caller's parameters.
            // RowTo<int> takes the first column of the first row.
            back.TotalCount = GetList<int>(string.Format("select count(*) from ({0})  t", sql), parm).ToList().FirstOrDefault();
            return back;
        }
        #endregion

        /// <summary>读取数据源数据</summary>
        internal void Reader(Action<Dictionary<string, object>> back, System.Data.IDataReader reader, bool isFirst = false)
        {
            // The flag is cleared at the start, so a callback can set IsCancelReader to stop the
            // reading loop after the current row.
            this.IsCancelReader = false;

            // Oracle values are read with GetOracleValue and unwrapped by ValueFormat. A null
            // Oracle value becomes null, as DBNull does in the general path below.
            if (reader is OracleDataReader)
            {

                OracleDataReader dr = (reader as OracleDataReader);
                while (dr.Read())
                {
                    Dictionary<string, object> dic_Entity = new Dictionary<string, object>();
                    /* 把当前记录所有字段写成字典格式存储 */
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        string dc = dr.GetName(i);
                        object ob = dr.GetOracleValue(i);
                        ob = ValueFormat(ob);
                        // A result set with two columns of the same name makes Dictionary.Add
                        // throw an ArgumentException.
                        dic_Entity.Add(dc, ob);
                    }
                    if (back != null)
                    {
                        back(dic_Entity);
                    }

                    // isFirst stops after the first row, which is how ReaderFirst reads a single
                    // record.
                    if (this.IsCancelReader || isFirst)
                    {
                        break;
                    }
                }
                // The reader is closed here. The using blocks in the callers then dispose an
                // already closed reader.
                reader.Close();
                return;


            }

            while (reader.Read())
            {
                Dictionary<string, object> dic_Entity = new Dictionary<string, object>();
                /* 把当前记录所有字段写成字典格式存储 */
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string dc = reader.GetName(i);
                    object ob = reader[i];
                    if (ob == DBNull.Value)
                    {
                        ob = null;
                    }
                    dic_Entity.Add(dc, ob);
                }
                if (back != null)
                {
                    back(dic_Entity);
                }
                if (this.IsCancelReader || isFirst)
                {
                    break;
                }
            }
            reader.Close();
        }

        /// <summary>读取数据源数据</summary>
        internal void Reader(Action<Dictionary<string, object>> back, string sql, params object[] parm)
        {
            // Unlike GetList, this throws when no connection is available.
            using (DBConn conn = OpenConn())
            {
                if (conn == null)
                {
                    throw new Exception("数据库连接失败");
                }
                WriteLog(sql, MsgType.调试信息, IsDebug);
                using (IDbCommand cmd = conn.CreateCommand(sql, parm))
                {
                    using (System.Data.IDataReader reader = cmd.ExecuteReader())
                    {
                        Reader(back, reader);
                    }
                }
            }
        }

        /// <summary>读取数据源数据</summary>
        public void Reader<T>(Action<T> back, string sql, params object[] parm)
        {
            /* 用Action参数动态处理 */
            Reader(

                (Dictionary<string, object> column_Values) =>
                {
                    // Each row dictionary is mapped before the callback sees it. A null callback
                    // still has every row mapped.
                    T entity = RowTo<T>(column_Values);
                    if (back != null)
                    {
                        back(entity);
                    }
                }, sql, parm);
        }

        /// <summary>读取数据源数据</summary>
        internal void Reader<T>(Action<T> back, IDataReader reader, bool isFirst = false)
        {
            Reader(

                (Dictionary<string, object> column_Values) =>
                {
                    T entity = RowTo<T>(column_Values);
                    if (back != null)
                    {
                        back(entity);
                    }
                }, reader, isFirst);
        }

        /// <summary>获取第一条数据</summary>
        public void ReaderFirst(Action<Dictionary<string, object>> back, string sql, params object[] parm)
        {
            // Reads at most one row and passes it to the callback. No rows means no callback at
            // all.
            using (DBConn conn = OpenConn())
            {
                if (conn == null)
                {
                    throw new Exception("数据库连接失败");
                }
                WriteLog(sql, MsgType.调试信息, IsDebug);
                using (IDbCommand cmd = conn.CreateCommand(sql, parm))
                {
                    using (System.Data.IDataReader reader = cmd.ExecuteReader())
                    {
                        Reader(back, reader, true);
                    }
                }
            }
        }

        /// <summary>获取第一条数据</summary>
        internal void ReaderFirst<T>(Action<T> back, System.Data.IDataReader reader)
        {

            Reader(back, reader, true);
        }


        /// <summary>数据库还原,使用条件DC.IsConn为False</summary>
        /// <param name="backFilePath">备份文件路径</param>
        /// <param name="newDataBase">创建的数据库名</param>
        /// <param name="s_DataSourcePath">MDF数据文件存储路径，MSSQLServer专用</param>
        /// <param name="s_DataSourceLogPath">LDF，MSSQLServer专用</param>
        public bool Revert(string backFilePath, string newDataBase = "", string s_DataSourcePath = "", string s_DataSourceLogPath = "")
        {
            // Restoring is entirely up to the provider. The two path arguments after the new
            // database name apply only to SqlServer.
            return ISource.Revert(backFilePath, newDataBase, s_DataSourcePath, s_DataSourceLogPath);
        }

        /// <summary>
        /// 把当前sql查出的数据转换为实体或值类型
        /// </summary>
        /// <typeparam name="T"> </typeparam>
        /// <param name="_column_Values">每个样本创建对象</param>
        /// <returns>成功返回数据，失败返回NULL</returns>
        internal T RowTo<T>(Dictionary<string, object> _column_Values)
        {
            // Types derived from Base.Entity are filled column by column from the schema. Any
            // other T is treated as a scalar taken from the row's first value.
            if (typeof(T).IsSubclassOf(typeof(Base.Entity)))
            {
                var cells = _column_Values.Select(c => new { columnName = c.Key, columnValue = c.Value }).ToArray();
                T entity = (T)Assembly.GetAssembly(typeof(T)).CreateInstance(typeof(T).FullName);
                var baseEntity = entity as Base.Entity;
                baseEntity.DC = this;
                /* 数据表每一列进行对象属性初始化（不区分大小写） */
                foreach (ColumnAttribute col in baseEntity.GetSchema().ListColumns)
                {
                    try
                    {

                        // Column names are compared in lower case, so a schema name of "UserId"
                        // matches a returned column "USERID". Missing columns and null values
                        // leave the property at its default.
                        var cell = cells.FirstOrDefault(c => c.columnName.ToLower() == col.Att_DataSourceColumnName.ToLower());
                        if (cell == null || cell.columnValue == null)
                        {
                            continue;
                        }


                        if (col.Att_DataType == System.Data.DbType.Boolean)
                        {
                            // A boolean column takes a bool as it is. Any other value becomes true
                            // only when ToInt gives 1, so 1 gives true and 0 or 2 gives false.
                            if (cell.columnValue is bool == true)
                            {
                                baseEntity.SetValue(col.Att_Column, cell.columnValue);
                                continue;

                            }
                            if (cell.columnValue.ToInt() == 1)
                            {
                                baseEntity.SetValue(col.Att_Column, true);
                                continue;
                            }


                            baseEntity.SetValue(col.Att_Column, false);
                            continue;

                        }
                        baseEntity.SetValue(col.Att_Column, cell.columnValue);
                    }
                    catch (Exception e)
                    {
                        // WriteLog with MsgType.异常 and canIgnore false throws, so an error on one
                        // column ends the whole mapping.
                        WriteLog(e.Message, MsgType.异常, true);

                    }
                }
                if (baseEntity is CEntity)
                {
                    (baseEntity as CEntity).SetChanged();
                }
                return entity;
            }
            else
            {
                object ob = _column_Values.Values.FirstOrDefault();
                // The type name is parsed as a TypeCode. For example, for T=int a database long 5
                // goes through ToInt. Other types are cast directly, which for a value type needs
                // the boxed value to be exactly that type and not null.
                switch (typeof(T).Name.GetValue<TypeCode>())
                {
                    case TypeCode.Int32:
                        ob = ob.ToInt();
                        break;
                    case TypeCode.Int16:
                        ob = ob.ToInt16();
                        break;
                    case TypeCode.Int64:
                        ob = ob.ToLong();
                        break;
                    default:
                        break;
                }
                return (T)ob;
            }
        }

        /// <summary> 执行SQL </summary>
        /// <returns> 受影响行数，失败返回-1 </returns>
        public int RunSql(string sql, params object[] parm)
        {
            // Returns the affected row count. Any failure, including having no connection, is
            // logged with canIgnore true and gives -1 instead of an exception.
            try
            {
                WriteLog(sql, MsgType.调试信息, IsDebug);
                int result = 0;
                using (DBConn conn = OpenConn())
                {

                    if (conn == null)
                    {
                        throw new Exception("数据库连接失败");
                    }

                    using (IDbCommand cmd = conn.CreateCommand(sql, parm))
                    {
                        result = cmd.ExecuteNonQuery();
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                WriteLog(sql, e.Message, MsgType.异常, true, true);

            }
            return -1;
        }


        #endregion
        #region 数据库保存处理
        /// <summary>保存到数据库</summary>
        public void Save()
        {
            // Saves every public field whose type name starts with "CTable", such as CTable`1, by
            // calling its Save method through reflection.
            foreach (FieldInfo f in this.GetType().GetFields().Where(c => c.FieldType.Name.IndexOf("CTable") == 0).ToArray())
            {
                object ob = f.GetValue(this);
                MethodInfo method = ob.GetType().GetMethod("Save");
                method.Invoke(ob, null);
            }
        }
        /// <summary>保存修改内容</summary>
        public void Save<T>(T[] table)
            where T : CEntity
        {
            using (DBConn conn = OpenConn()/* 打开链接 */)
            {
                if (conn == null)
                {
                    throw new Exception("数据库连接失败");
                }
                // All entities share one transaction, with each entity getting its own command
                // from it. Commit runs only after every save has returned.
                using (DBTransaction trans = new DBTransaction(conn.Conn))
                {
                    foreach (var entity in table)
                    {
                        IDbCommand command = trans.CreateCommand();

                        Save(entity, command);
                    }
                    trans.Commit();
                }
            }
        }

        /// <summary>保存修改内容</summary>
        public void Save<T>(List<T> table)
            where T : CEntity
        {
            Save<T>(table.ToArray());
        }

        /// <summary>将CorDataEntity类型的对象数据在数据库中保存</summary>
        public void Save(CEntity entity)
        {

            using (DBConn conn = OpenConn())
            {
                if (conn == null)
                {
                    throw new Exception("数据库连接失败");
                }
                // A single entity is saved on a plain command with no transaction.
                using (IDbCommand cmd = conn.Conn.Ado.Connection.CreateCommand())
                {
                    Save(entity, cmd);
                }
            }
        }

        /// <summary>将CorDataEntity类型的对象数据在数据库中保存</summary>
        public void Save<T>(T _entity, IDbCommand command)
        {

            // The entity is bound to this context before its status is read.
            CEntity entity = _entity as CEntity;
            entity.DC = this;
            EEntityStatus status = entity.GetStatu();

            //以下判断强制执行源数据检测
            if (status == EEntityStatus.None || status == EEntityStatus.Changed ||
                status == EEntityStatus.ChangedAllColumn)
            {

                // For None and changed statuses, SetStatu recalculates the status. If nothing has
                // really changed, the entity is re-marked and no SQL runs. Insert and Delete
                // statuses skip this check.
                entity.SetStatu();
                if (entity.GetStatu() == EEntityStatus.None)
                {
                    entity.SetChanged();
                    return;
                }

            }
            status = entity.GetStatu();
            // Changed and ChangedAllColumn both lead to an update. Insert and Delete go to the
            // matching provider call.
            switch (status)
            {
                case EEntityStatus.Changed:
                    /* 修改更新 */
                case EEntityStatus.ChangedAllColumn:
                    /* 修改更新 */
                    ISource.Update(_entity, command);
                    break;
                case EEntityStatus.Insert:
                    /* 新建插入 */
                    ISource.Insert(_entity, command);

                    break;

                case EEntityStatus.Delete:
                    /* 删除 */
                    ISource.Delete(_entity, command);

                    break;
            }
            // After the write, SetChanged is called on the entity again.
            entity.SetChanged();
        }
        #endregion

        #region 数据删除
        /// <summary>数据表删除</summary>
        public void Delete<T>(T[] table)
            where T : CEntity
        {

            using (DBConn conn = OpenConn()/* 打开链接 */)
            {
                if (conn == null)
                {
                    throw new Exception("数据库连接失败");
                }
                // Deletes share one transaction, and each entity gets a command from it. Commit
                // runs only after every delete has returned.
                using (DBTransaction trans = new DBTransaction(conn.Conn))
                {
                    foreach (var entity in table)
                    {
                        IDbCommand command = trans.CreateCommand();

                        Delete(entity, command);
                    }
                    trans.Commit();
                }
            }
        }
        /// <summary>数据表删除</summary>
        public void Delete<T>(List<T> table)
          where T : CEntity
        {
            Delete<T>(table.ToArray());
        }
        /// <summary>数据表删除</summary>
        public void Delete(CEntity entity)
        {
            using (DBConn conn = OpenConn()/* 打开链接 */)
            {
                if (conn == null)
                {
                    throw new Exception("数据库连接失败");
                }
                using (IDbCommand cmd = conn.Conn.Ado.Connection.CreateCommand())
                {
                    Delete(entity, cmd);
                }
            }
        }

        /// <summary>数据表删除</summary>
        public void Delete<T>(T _entity, IDbCommand command)
        {
            (_entity as CEntity).DC = this;
            // A delete goes straight to the provider without checking the entity's status.
            ISource.Delete(_entity, command);

        }
        #endregion


        /// <summary>
        /// 转换 CSYS_TableColumn为DataColumnAtrribute
        /// </summary>
        /// <param name="column"> 列 </param>
        /// <returns> 值 </returns>
        private DataColumnAttirbute SYSTableColums_ToAttribute(CSYS_TableColumn column)
        {
            // Copies the provider's column description into a column attribute. The index and
            // primary key flags are true whenever the matching name is not blank.
            DataColumnAttirbute att = new DataColumnAttirbute()
            {
                Att_AlowNULL = column.IsNullAble,
                IsIdentity = column.IsIndentity,
                Att_Column = column.ColumnName,
                Att_DataLength = column.ColumnDataLength,
                Att_DataSourceColumnName = column.ColumnName,
                Att_DFName = column.DF_Name,
                Att_IndexesName = column.Indexes_Name,
                Att_ISIndexes = !string.IsNullOrWhiteSpace(column.Indexes_Name),
                IsPrimaryKey = !string.IsNullOrWhiteSpace(column.PrimaryKeyName),
                Att_PrimaryKeyName = column.PrimaryKeyName,
                Extended_Property = column.Extended_Property
            };
            // SqlServer and Oracle type names are parsed into their provider enums and then turned
            // into a DbType. Other providers let ISource map the type name.
            switch (_connConfig.DbType)
            {


                case DbType.SqlServer:
                    att.Att_DataType_SqlServer = column.ColumnDataType.GetValue<System.Data.SqlDbType>();
                    att.Att_DataType = DataTypeCover.ToDbType(att.Att_DataType_SqlServer);
                    break;
                case DbType.Oracle:

                    att.Att_DataType_Oracle = column.ColumnDataType.GetValue<OracleDbType>();
                    att.Att_DataType = DataTypeCover.ToDbType(att.Att_DataType_Oracle);
                    break;
                default:
                    att.Att_DataType = ISource.GetDBType(column.ColumnDataType);
                    break;

            }
            return att;
        }


        #region 私有方法
        /// <summary>
        /// DBNull becomes null. Oracle provider types are recognised by their namespace and
        /// unwrapped through their IsNull and Value properties, so a null Oracle value also becomes
        /// null. Any other value is returned unchanged.
        /// </summary>
        private object ValueFormat(object dataValue)
        {
            if (dataValue is DBNull)
            {
                return null;
            }
            if (dataValue == null)
            {
                return dataValue;
            }

            Type type = dataValue.GetType();
            if (type.FullName.IndexOf("Oracle.ManagedDataAccess.Types") == 0)
            {
                if ((bool)(type.GetProperty("IsNull").GetValue(dataValue, null)))
                {
                    return null;
                }
                else
                {

                    return type.GetProperty("Value").GetValue(dataValue, null);
                }

            }
            return dataValue;
        }

        /// <summary>升级数据库版本</summary>
        public bool UpdateData(bool beforeCheckAllSchema = false)
        {

            try
            {
                // Nothing runs when the stored version already reaches the highest key for this
                // phase. For example, stored 5 and keys up to 5 returns true at once.
                if (GetDBVersion(beforeCheckAllSchema) >= GetUpdateVersion(beforeCheckAllSchema))
                {
                    return true;
                }

                DataSource_Version.DC = this;
                // The first version row is reused, or a new one is made when the table is empty.
                var version = DataSource_Version.FirstOrDefault();
                if (version == null)
                {
                    version = new DataSource_Version();
                }

                int dbVersion = GetDBVersion(beforeCheckAllSchema);
                // Only steps for the requested phase run, in ascending key order, and only keys
                // above the stored version. For example, stored 3 with keys 2, 4 and 5 runs 4 and
                // then 5.
                foreach (var kv in List_Update_Sql.Where(c => c.Value.BeforeCheckAllSchema == beforeCheckAllSchema).OrderBy(c => c.Key).ToArray())
                {

                    if (dbVersion < kv.Key)
                    {
                        // OnRun is called only when the step has no sql text.
                        if (!string.IsNullOrWhiteSpace(kv.Value.Sql))
                        {
                            // A step with no provider list runs on every database. Otherwise it
                            // runs only when the current DbType is in its list.
                            if (kv.Value.Provider == null || kv.Value.Provider.Length == 0)
                            {
                                try
                                {
                                    // RunSql reports failure as -1, so it is turned into an
                                    // exception here. CanIgnore then decides whether the step is
                                    // skipped or the whole upgrade ends.
                                    if (this.RunSql(kv.Value.Sql) < 0)
                                    {
                                        throw new Exception("数据更新异常：" + kv.Value.Sql);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log?.Write(e, MsgType.异常);

                                    if (!kv.Value.CanIgnore)
                                    {
                                        throw e;
                                    }

                                }
                            }
                            else
                            {
                                foreach (var pp in kv.Value.Provider)
                                {
                                    if (pp == this._connConfig.DbType)
                                    {
                                        try
                                        {
                                            if (this.RunSql(kv.Value.Sql) < 0)
                                            {
                                                throw new Exception("数据更新异常：" + kv.Value.Sql);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            Log?.Write(e, MsgType.异常);
                                            if (!kv.Value.CanIgnore)
                                            {
                                                throw e;
                                            }

                                        }
                                    }
                                }
                            }



                        }
                        else
                        if (kv.Value.OnRun != null)
                        {
                            kv.Value.OnRun();
                        }
                        // The event and the version record are updated even when the step's
                        // provider list did not include the current DbType.
                        OnUpdatedDataVersion?.Invoke(kv.Key);
                        //执行当前版本
                        if (beforeCheckAllSchema)
                        {
                            version.VersionBefor = kv.Key;
                        }
                        else
                        {
                            version.Version = kv.Key;
                        }
                        // The version is saved after each step, so a later failure leaves the
                        // earlier steps recorded and they are not run again.
                        this.Save(version);

                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Any error that gets this far is logged and reported as false.
                Log?.Write(e);
                return false;
            }
        }
        #endregion
        /// <summary>
        /// Empty virtual hook called at the end of the main constructor. Subclasses can override it
        /// to fill List_Update_Sql.
        /// </summary>
        public virtual void UpdateVersion()
        {

        }

        internal void WriteLog(string msg, MsgType msgType, bool isWriteLog = true, bool canIgnore = false)
        {
            // A message containing this fixed text is neither logged nor thrown.
            if (msg.IndexOf("正在中止线程") >= 0)
            {
                return;
            }
            if (this.Log != null)
            {
                if (isWriteLog)
                {
                    // Exception messages get a prefix. Nothing is logged when Log is null or
                    // isWriteLog is false.
                    this.Log.Write((msgType == MsgType.异常 ? "CDataContext异常" : "") + msg, msgType);
                }
            }

            // The throw happens even when nothing was logged, unless canIgnore is true.
            if (msgType == MsgType.异常 && !canIgnore)
            {
                throw new Exception(msg);
            }
        }
        internal void WriteLog(string sql, string msg, MsgType msgType, bool isWriteLog, bool canIgnore = false)
        {
            // The sql and the message are joined with no separator.
            WriteLog(string.Format("{0}{1}", sql, msg), msgType, isWriteLog, canIgnore);

        }
        internal void WriteLog(Exception ex, bool canIgnore = false)
        {
            WriteLog(ex.Message, MsgType.异常, true, canIgnore);

        }
        /// <summary>isEx: 记录错误(不抛出); 否则为调试信息, isShowTime或IsDebug时记录</summary>
        internal void WriteLog(string sql, string msg = null, bool isEx = false, bool isShowTime = false)
        {
            // Errors go in as MsgType.Error, not MsgType.异常. Other messages are logged only when
            // isShowTime or IsDebug is set.
            WriteLog(sql + msg, isEx ? MsgType.Error : MsgType.调试信息, isEx || isShowTime || IsDebug);
        }

        /// <summary>
        /// 数据库是否能连接
        /// </summary>
        public bool ConnTest
        {
            get
            {
                // Opens and releases a pooled connection. This can wait while the pool is full,
                // and it gives false when the configuration is unusable or the open fails.
                Build();
                bool isConn = false;
                using (DBConn conn = OpenConn())
                {
                    isConn = conn != null;
                }
                return isConn;
            }
        }



        public bool Backup(string saveFile)
        {
            // The backup format and location depend on the provider.
            return ISource.Backup(saveFile);
        }
        /// <summary>
        /// 创建类说明
        /// </summary>
        /// <param name="FileDir">文件路径</param>
        /// <param name="DefaultNameSpace">命名空间</param>
        public void CreateClassFile(string FileDir, string DefaultNameSpace = null)
        {

            //生成Table
            var FilePath = Directory.CreateDirectory(FileDir);
            // Each table becomes TableName.cs under Tables, with a class deriving from CEntity. An
            // existing file of the same name is overwritten.
            var tableDIr = FilePath.CreateSubdirectory("Tables");

            foreach (var table in this.ISource.GetTables())
            {

                List<string> lines = new List<string>();
                //start
                lines.AddRange(
                    new List<string>()
                    {
                        "using System;",
                        "using System.Collections.Generic;",
                        "using System.Text;",
                        "using BaseLibrary.CDataContext;",
                        "using BaseLibrary.CDataContext.CAttribute;",
                        string.Format("\tpublic class {0}:CEntity" ,table.TableName),
                        "\t{"
                    });
                foreach (var col in this.ISource.GetColumns(table.TableName, table.SchemaName))
                {
                    DataColumnAttirbute a = CPublic.CreateInstance<DataColumnAttirbute>();
                    a.Att_Column = col.ColumnName;
                    a.Extended_Property = col.Extended_Property;
                    a.Att_AlowNULL = col.IsNullAble;
                    a.IsIdentity = col.IsIndentity;
                    a.Att_DataLength = col.ColumnDataLength;
                    a.Att_DataType = ISource.GetDBType(col.ColumnDataType);
                    a.Att_DecimalDigit = col.DecimalDigit;
                    a.Att_DefaultValue = col.DefaultValue;
                    a.Att_DFName = col.DF_Name;
                    a.Att_IndexesName = col.Indexes_Name;
                    a.Att_ISIndexes = !string.IsNullOrWhiteSpace(col.Indexes_Name);
                    a.IsPrimaryKey = !string.IsNullOrWhiteSpace(col.PrimaryKeyName);
                    a.Att_PrimaryKeyName = col.PrimaryKeyName;
                    // Writes the attribute with the column name, key, length, null, identity,
                    // decimal, default-constraint and index settings. Boolean values are
                    // lowercased to match C# literals.
                    lines.Add("\t\t[DataColumnAttirbute(Att_Column=\"" + a.Att_Column + "\",IsPrimaryKey=" + a.IsPrimaryKey.ToString().ToLower() + ",Att_DataLength=" + a.Att_DataLength + ",Att_AlowNULL=" + a.Att_AlowNULL.ToString().ToLower() + ",IsIdentity=" + a.IsIdentity.ToString().ToLower() + ",Att_DecimalDigit=" + a.Att_DecimalDigit + ",Att_DFName=\"" + a.Att_DFName + "\",Att_IndexesName=\"" + a.Att_IndexesName + "\")]");
                    // The property type is the name of the .NET type for the column's DbType, such
                    // as Int32 or String.
                    lines.Add(string.Format("\t\tpublic {0} {1} ", DataTypeCover.ToType(a.Att_DataType).Name, a.Att_Column) + "{ get; set; } ");
                }

                //end
                lines.Add("\t}");
                if (!string.IsNullOrWhiteSpace(DefaultNameSpace))
                {
                    // The five using lines fill indexes 0 to 4. The namespace line goes in at
                    // index 5, before the class line, and its opening brace at index 6, with the
                    // closing brace appended. Without a namespace, the class is written at the top
                    // level.
                    lines.Insert(5, string.Format("namespace {0}.Tables", DefaultNameSpace));
                    lines.Insert(6, "{");
                    lines.Add("}");
                }
                var fullFile = Path.Combine(tableDIr.FullName, table.TableName + ".cs");
                File.WriteAllLines(fullFile, lines.ToArray());
            }


            //生成视图
            var viewDir = FilePath.CreateSubdirectory("Views");

            // Each view item is formatted directly as the class and file name. Its columns are
            // read from the ColumnsName and ColumnsType entries.
            foreach (var view in this.ISource.GetViews())
            {
                List<string> lines = new List<string>();
                //start
                lines.AddRange(
                    new List<string>()
                    {
                        "using System;",
                        "using System.Collections.Generic;",
                        "using System.Text;",
                        "using BaseLibrary.CDataContext;",
                         "using BaseLibrary.CDataContext.CAttribute;",
                        string.Format("\tpublic class {0}:CViewEnitity" ,view),
                        "\t{"
                    });
                foreach (var col in this.ISource.GetViewColumns(view))
                {

                    string columnsName = string.Format("{0}", col["ColumnsName"]);
                    System.Data.DbType columnsType = ISource.GetDBType(string.Format("{0}", col["ColumnsType"]));
                    lines.Add(string.Format("\t\tpublic {0} {1} ", DataTypeCover.ToType(columnsType).Name, columnsName) + "{ get; set; } ");
                }

                //end
                lines.Add("\t}");
                if (!string.IsNullOrWhiteSpace(DefaultNameSpace))
                {
                    lines.Insert(5, string.Format("namespace {0}.Views", DefaultNameSpace));
                    lines.Insert(6, "{");
                    lines.Add("}");
                }
                var fullFile = Path.Combine(viewDir.FullName, view + ".cs");
                File.WriteAllLines(fullFile, lines.ToArray());
            }
        }

        #region 版本处理
        /// <summary>获取数据库当前版本</summary>
        /// <param name="BeforCheckSchema">表结构检查前版本指示 False表示表结构文件检查后处理</param>
        public int GetDBVersion(bool BeforCheckSchema = false)
        {
            // An unreachable database reports version 0. Otherwise the highest stored value for
            // the requested phase is returned, with -1 passed to ToInt.
            if (!ConnTest)
            {
                return 0;
            }
            if (BeforCheckSchema)
            {
                return this.DataSource_Version.Max(c => c.VersionBefor).ToInt(-1);
            }
            return this.DataSource_Version.Max(c => c.Version).ToInt(-1);
        }
        /// <summary>获取代码中版本集合的最大版本</summary>
        /// <param name="BeforCheckSchema">表结构检查前版本指示 False表示表结构文件检查后处理</param>
        public int GetUpdateVersion(bool BeforCheckSchema = false)
        {
            // Only steps of the requested phase count. Keys 1, 4 and 7 give 7, and no steps gives
            // -1.
            var collection = List_Update_Sql.Where(c => c.Value.BeforeCheckAllSchema == BeforCheckSchema);
            return Math.Max(-1, collection.Count() == 0 ? -1 : collection.Max(c => c.Key));

        }
        #endregion

        /// <summary>
        /// 检查数据库架构
        /// </summary>
        public void CheckAllSchema()
        {
            // Returns silently when no connection can be opened.
            if (!ConnTest)
            {
                return;
            }
            try
            {
                // The version table is checked first because the version reads and UpdateData
                // below query it.
                this.CheckTable(new DataSource_Version());

                int dbVersion = GetDBVersion();
                int codeVersion = GetUpdateVersion();
                int dbVersionBefor = GetDBVersion(true);
                int codeVersionBefor = GetUpdateVersion(true);

                // Nothing is done when version rows exist and both phases are already at or above
                // their highest code key.
                if (DataSource_Version.Count() > 0 &&
                    dbVersion >= codeVersion &&
                    dbVersionBefor >= codeVersionBefor)
                {
                    return;
                }
                // Steps marked to run before the schema check must succeed before tables are
                // touched.
                if (!this.UpdateData(true))
                {
                    throw new System.Exception("数据库更新前数据更新异常。");
                }
                // Table fields are found by the ITable interface name. The first generic argument
                // of each field's runtime type gives the entity type, whose schema is then read.
                var viewdatas = this.GetType().GetFields().Where(c => c.FieldType.GetInterface(typeof(CDataContext.ITable).Name) != null).
                    Select(c => this.GetSchema(c.GetValue(this).GetType().GetGenericArguments().FirstOrDefault())).
                    Where(c => c is DataTableattirbute).
                     Select(c => c as DataTableattirbute).ToArray();
                this.CheckTable(viewdatas);

                // View schemas are ordered by ViewIndex ascending before being checked.
                var viewData = this.GetType().GetFields().Where(c => c.FieldType.GetInterface(typeof(IView).FullName) != null).
                    Select(c => this.GetSchema(c.GetValue(this).GetType().GetGenericArguments().FirstOrDefault())).
                    Where(c => c is DataViewAttribute).Select(c => c as DataViewAttribute).OrderBy(c => c.ViewIndex).ToArray();

                this.CheckView(viewData);

                // Module fields are read through GetModuleSchema, which creates a new instance of
                // each module type.
                var moduleSchema = GetType().GetFields().Where(c => c.FieldType.GetInterface(typeof(CDataContext.ISqlModule).FullName) != null).
                    Select(c => GetModuleSchema(c.GetValue(this).GetType())).ToArray();
                this.CheckModule(moduleSchema);

                // The after-schema steps run last, and their true or false result is not checked
                // here.
                UpdateData(false);

            }
            catch (System.Exception e)
            {
                // The error is logged and then rethrown to the caller.
                Log?.Write(e);
                throw;
            }
        }
        #region 架构处理

        /// <summary>检查模块</summary>
        public void CheckModule(CDataContext.CAttribute.SqlModuleAttribute[] modules)
        {
            // Module checking is entirely up to the provider.
            ISource.CheckModule(modules);
        }

        /// <summary>检查模块</summary>
        public void CheckModule(CDataContext.CAttribute.SqlModuleAttribute module)
        {
            CheckModule(new CDataContext.CAttribute.SqlModuleAttribute[] { module });
        }

        /// <summary>检查模块</summary>
        public void CheckModule(CSqlModule module)
        {
            CheckModule(module.GetSchema());
        }


        /// <summary>检查表(数据表如果没有建将新创建),数据表如果没有建将新创建</summary>
        public void CheckTable(CDataContext.CAttribute.DataTableattirbute[] tableSchema)
        {
            // The provider creates any table in the list that is missing.
            ISource.CheckTable(tableSchema);
        }
        /// <summary>检查表(数据表如果没有建将新创建),数据表如果没有建将新创建</summary>
        public void CheckTable(CDataContext.CAttribute.DataTableattirbute tableSchema)
        {
            this.CheckTable(new CDataContext.CAttribute.DataTableattirbute[] { tableSchema });
        }

        /// <summary>检查表(数据表如果没有建将新创建),数据表如果没有建将新创建</summary>
        public void CheckTable(CEntity ce)
        {
            // The context is set before GetSchema, matching what GetSchema(Type) does.
            ce.DC = this;
            this.CheckTable((ce.GetSchema()) as CDataContext.CAttribute.DataTableattirbute);
        }
        /// <summary>检查视图(视图如果没有建将新创建)</summary>
        public void CheckView(CDataContext.CAttribute.DataViewAttribute[] viewSchema)
        {
            ISource.CheckView(viewSchema);
        }
        /// <summary>检查视图(视图如果没有建将新创建)</summary>
        public void CheckView(CDataContext.CAttribute.DataViewAttribute viewSchema)
        {
            this.CheckView(new CDataContext.CAttribute.DataViewAttribute[] { viewSchema });
        }

        /// <summary>检查视图(视图如果没有建将新创建)</summary>
        public void CheckView(CViewEnitity ce)
        {
            // As with tables, the context is set before the view schema is read.
            ce.DC = this;
            this.CheckView((ce.GetSchema()) as CDataContext.CAttribute.DataViewAttribute);
        }


        /// <summary>
        /// 创建数据库,如果数据文件存在不做任何处理  
        /// </summary>
        /// <param name="fileName">创建的数据库或文件名</param>
        /// <param name="logFileName">日志文件名，SqlServer有效</param>
        public void CreateDataBase(string fileName = null, string logFileName = null)
        {
            // The provider creates the database. The log file name is used by SqlServer.
            ISource.CreateDataBase(fileName, logFileName);

        }

        /// <summary>
        /// 快速收缩数据库大小
        /// </summary>
        public void ResizeDataBase()
        {
            // Shrinking is entirely up to the provider.
            ISource.ResizeDataBase();
        }

        #endregion
    }

}
