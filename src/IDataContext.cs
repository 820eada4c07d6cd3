/*
 * Contract for a data context over a SqlSugar client. It holds connection settings, a version log
 * table with per-version upgrade steps, schema checks for modules, tables and views, database
 * create, drop, restore and resize, and queries returning dictionaries or typed objects, with
 * paging, streaming callbacks, save and delete. All members are abstract except UpdateVersion,
 * whose default body does nothing.
 */
using BaseLibrary.CDataContext.CAttribute;
using BaseLibrary.CDataContext.CSource;
using BaseLibrary.ClassLibrary;
using BaseLibrary.ClassLibrary.EAFLog;
using SqlSugar;
using System;
using System.Collections.Generic;
using System.Data;

namespace BaseLibrary.CDataContext
{
    /// <summary>
    /// Extends IDisposable, so implementations can be used in using blocks.
    /// </summary>
    public interface IDataContext : IDisposable
    {
        #region  内部配置信息+

        /// <summary>
        /// 数据库连接配置
        /// </summary>
        ConnectionConfig connConfig { get; set; }

        /// <summary>
        /// 数据安装完成后运行的代码接口
        /// </summary>
        Action<int> OnUpdatedDataVersion { get; set; }

        /// <summary>
        /// 本地安装文件的路径
        /// </summary>
        string Local_Set_Path { get; set; }

        /// <summary>
        /// 储存视图的信息
        /// </summary>
        Dictionary<string, DataTableViewBaseAttribute> dic_Schema { get; set; }

        /// <summary>
        /// 是否调式代码
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        bool IsDebug { get; set; }

        /// <summary>
        /// 最大连接数
        /// </summary>
        int MaxConnCount { get; set; }

        /// <summary>
        /// 日志
        /// </summary>
        Log Log { get; set; }

        #endregion

        #region  运行、可用表和SQL完整的表+

        /// <summary>
        /// 版本日志表
        /// </summary>
        CTable<DataSource_Version> DataSource_Version { get; set; }

        ModulePager ModulePager { get; set; }

        /// <summary>
        /// Exposes the same client type that DBConn and DBTransaction wrap.
        /// </summary>
        ISqlSugarClient Conn { get; set; }

        string ConnectionString { get; set; }

        /// <summary>
        /// 取消当前运行的Reader
        /// </summary>
        bool IsCancelReader { get; set; }

        /// <summary>
        /// 需要更新的服务器SQL列表
        /// </summary>
        Dictionary<int, VersionSql> List_Update_Sql { get; set; }

        /// <summary>
        /// Read-only, unlike the settable configuration members above.
        /// </summary>
        bool ConnTest { get; }

        #endregion

        #region  检查更改+

        /// <summary>
        /// The two version getters take a flag that defaults to false, and UpdateData and
        /// VersionSql.BeforeCheckAllSchema carry the same flag, which selects whether
        /// CheckAllSchema runs first.
        /// </summary>
        void CheckAllSchema();

        void CreateClassFile(string FileDir, string DefaultNameSpace = null);

        int GetDBVersion(bool BeforCheckSchema = false);

        int GetUpdateVersion(bool BeforCheckSchema = false);

        #endregion

        #region  检查模块是否存在

        /// <summary>
        /// Modules can be checked as an attribute array, a single attribute or a CSqlModule. Tables
        /// and views below follow the same pattern, with entity overloads taking CEntity or
        /// CViewEnitity.
        /// </summary>
        void CheckModule(CAttribute.SqlModuleAttribute[] modules);

        void CheckModule(CAttribute.SqlModuleAttribute module);

        void CheckModule(CSqlModule module);

        #endregion

        #region  检查表是否存在+

        void CheckTable(CAttribute.DataTableattirbute[] tableSchema);

        void CheckTable(CAttribute.DataTableattirbute tableSchema);

        void CheckTable(CEntity ce);

        #endregion

        #region  检查视图是否存在+

        void CheckView(CAttribute.DataViewAttribute[] viewSchema);

        void CheckView(CAttribute.DataViewAttribute viewSchema);

        void CheckView(CViewEnitity ce);

        #endregion

        #region  数据库操作+

        void CreateDataBase(string fileName = null, string logFileName = null);

        void DropDataBase();

        #endregion

        #region  查询架构和结构的操作

        CSource.CSYS_TableColumn[] GetColumns(string tableName, string schemaName = null);

        CSource.CSYS_Table[] GetTables();

        CSource.CSYS_TRIGGER[] GetTriggers();

        /// <summary>
        /// The query methods take SQL plus a params argument array. The untyped overloads return
        /// each row as a column-name-to-value dictionary.
        /// </summary>
        List<Dictionary<string, object>> GetList(string sql, params object[] parm);

        List<T> GetList<T>(string sql, params object[] parm);

        List<Dictionary<string, object>> GetListByModule(CSqlModule module);

        List<T> GetListByModule<T>(CSqlModule module);

        /// <summary>
        /// One GetParameter overload names the parameter and the other gives it by index, and both
        /// carry the column attribute alongside the value.
        /// </summary>
        IDbDataParameter GetParameter(string parameterName, object value, CAttribute.DataColumnAttirbute column);

        IDbDataParameter GetParameter(int index, object value, CAttribute.DataColumnAttirbute column);

        DataColumnAttirbute[] GetTableColumnsAttribute(string tableName, string schemaName = null);

        CSYS_TableColumn[] GetTableColumns(string tableName, string schemaName = null);

        /// <summary>
        /// Returns a DBConn. Disposing it with Dispose() leaves its connection open; Dispose(true)
        /// closes it.
        /// </summary>
        DBConn OpenConn();

        #endregion

        #region  分页查询函数+

        /// <summary>
        /// All paging methods default to page 1 with 50 rows and return a PagerBack. They accept a
        /// raw SQL string, a SqlSugar queryable, an entity type or a table or view name, with
        /// optional where, order and field lists.
        /// </summary>
        PagerBack<Dictionary<string, object>> PagerByModule(string runSql, string order, int pagerIndex = 1, int pageSize = 50);

        PagerBack<T> PagerByModule<T>(string runSql, string order, int pagerIndex = 1, int pageSize = 50);

        PagerBack<T> Pager<T>(ISugarQueryable<T> query, int pageIndex = 1, int pageSize = 50);

        PagerBack<T> Pager<T>(int pageIndex = 1, int pageSize = 50, string where = "", string order = "", string fields = "*");

        PagerBack<Dictionary<string, object>> Pager(string tableViewName, int pageIndex = 1, int pageSize = 50, string where = "", string order = "", string fields = "*");

        PagerBack<T> PagerSql<T>(int pageIndex = 1, int pageSize = 50, string sql = "", string where = "", string order = "");

        PagerBack<Dictionary<string, object>> PagerSql(int pageIndex = 1, int pageSize = 50, string sql = "", string where = "", string order = "");

        #endregion

        #region  流形式查询函数+

        /// <summary>
        /// Results are handed row by row to the callback instead of being returned as a list.
        /// </summary>
        void Reader<T>(Action<T> back, string sql, params object[] parm);

        void ReaderFirst(Action<Dictionary<string, object>> back, string sql, params object[] parm);

        #endregion

        #region  恢复和调整优化

        bool Revert(string backFilePath, string newDataBase = "", string s_DataSourcePath = "", string s_DataSourceLogPath = "");

        void ResizeDataBase();

        #endregion

        #region  SQL运行函数+

        /// <summary>
        /// Returns an int for the executed SQL.
        /// </summary>
        int RunSql(string sql, params object[] parm);

        #endregion

        #region  保存实体+

        void Save();

        void Save<T>(T[] table) where T : CEntity;

        void Save<T>(List<T> table) where T : CEntity;

        void Save(CEntity entity);

        /// <summary>
        /// The overloads taking an IDbCommand let a caller supply a command it built, for example
        /// one enlisted through DBTransaction.CreateCommand().
        /// </summary>
        void Save<T>(T _entity, IDbCommand command);

        #endregion

        #region  删除实体+

        void Delete<T>(T[] table) where T : CEntity;

        void Delete<T>(List<T> table) where T : CEntity;

        void Delete(CEntity entity);

        /// <summary>
        /// Delete mirrors Save: arrays, lists, a single entity, or an entity with a caller-supplied
        /// command.
        /// </summary>
        void Delete<T>(T _entity, IDbCommand command);

        #endregion

        #region  初始化功能

        /// <summary>
        /// 更新数据库结构函数
        /// </summary>
        /// <param name="beforeCheckAllSchema">运行自定义SQL之前，要不要优先运行CheckAllSchema</param>
        bool UpdateData(bool beforeCheckAllSchema = false);


        #endregion


        /// <summary>
        /// 更新版本
        /// </summary>
        void UpdateVersion() { }
    }
}
