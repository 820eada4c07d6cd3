using System.Collections.Generic;
using System.Data;
using BaseLibrary.CDataContext.CAttribute;

namespace BaseLibrary.CDataContext.CSource
{
    /// <summary>
    /// 数据源接口
    /// </summary>
    internal interface ISource
    {
        /// <summary>
        /// The data context this source works for; it is settable, so it must be assigned before
        /// any member that needs the connection is called.
        /// </summary>
        DataContext DC { get; set; }
        /// <summary>
        /// Maps a column type name as the database reports it to a System.Data.DbType, so schema
        /// reads from different engines can be compared against entity columns in one type system.
        /// </summary>
        DbType GetDBType(string DBTypeInDB);

        /// <summary>
        /// 获取视图的字段结构
        /// </summary>
        /// <param name="ViewName"></param>
        /// <returns></returns>
        List<System.Collections.Generic.Dictionary<string,object>> GetViewColumns(string ViewName);

        /// <summary>
        /// 获取字段的Sql
        /// </summary>
        /// <param name="column"></param>
        /// <param name="isAdd">类型</param>
        /// <param name="IncludeNullTag">是否包含非空标记</param>
        string GetColumnSql(DataColumnAttirbute column, bool isAdd = true, bool IncludeNullTag = true);

        /// <summary>
        /// 获取字段类型的Sql
        /// </summary>
        string GetColumnTypeSql(DataColumnAttirbute column);

        /// <summary>
        /// 获取主键Sql
        /// </summary>
        string GetPrimaryKeySql(DataTableattirbute table);


        /// <summary>
        /// 检测数据表结构
        /// </summary>
        /// <param name="tables">新的数据表结构数组</param>
        void CheckTable(DataTableattirbute[] tables);

        /// <summary>
        /// 检查视图
        /// </summary>
        /// <param name="views"></param>
        void CheckView(DataViewAttribute[] views);

        /// <summary>
        /// Checks SQL modules against the database, in the same way that CheckTable and CheckView
        /// check tables and views.
        /// </summary>
        void CheckModule(SqlModuleAttribute[] modules);




        /// <summary>
        /// 获取某个表的结构
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        CSYS_TableColumn[] GetColumns(string tableName, string schemaName = null);

        /// <summary>
        /// 获取所有表
        /// </summary>
        /// <returns></returns>
        CSYS_Table[] GetTables();

        /// <summary>
        /// 获取所有视图
        /// </summary>
        /// <returns></returns>
        string[] GetViews();

        /// <summary>
        /// 获取数据库触发器
        /// </summary>
        /// <returns></returns>
        CSYS_TRIGGER[] GetTrigger();

        #region 插入、更新、删除操作

        /// <summary>
        /// Inserts one entity through a command supplied by the caller instead of one created here,
        /// so the caller decides the connection the insert runs on.
        /// </summary>
        void Insert<T>(T _entity, IDbCommand command);

        /// <summary>
        /// Updates one entity through the caller's command, as with Insert.
        /// </summary>
        void Update<T>(T _entity, IDbCommand command);

        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="parameterName"></param>
        /// <param name="value"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        IDbDataParameter GetParameter(string parameterName,object value, DataColumnAttirbute column);

        /// <summary>
        /// 获取参数
        /// 描述 ：使用索引的方式
        /// </summary>
        /// <param name="index"></param>
        /// <param name="value"></param>
        /// <param name="column"></param>
        /// <returns></returns>
        IDbDataParameter GetParameter(int index, object value, DataColumnAttirbute column);


        /// <summary>
        /// Deletes one entity through the caller's command, as with Insert.
        /// </summary>
        void Delete<T>(T _entity, IDbCommand command);

        /// <summary>
        /// Takes no entity and only a type, so it acts on all rows of the table mapped to T rather
        /// than on a single entity.
        /// </summary>
        void Clear<T>(IDbCommand command);

        #endregion

        #region 数据库管理接口

        /// <summary>
        /// 备份
        /// </summary>
        bool Backup(string saveFile);

        /// <summary>
        /// 还原数据库
        /// </summary>
        /// <param name="backFilePath"></param>
        /// <param name="newDataBase"></param>
        /// <param name="s_DataSourcePath"></param>
        /// <param name="s_DataSourceLogPath"></param>
        /// <returns></returns>
        bool Revert(string backFilePath,
            string newDataBase = "",
            string s_DataSourcePath = "",
            string s_DataSourceLogPath = "");

        /// <summary>
        /// 切换新数据库
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="newDataBaseName"></param>
        /// <returns></returns>
        string ConnectionChange(string connectionString,
            string newDataBaseName);

        /// <summary>
        /// 创建数据库
        /// </summary>
        /// <param name="fileName">数据库文件名</param>
        /// <param name="logFileName">日志文件名</param>
        void CreateDataBase(string fileName = null, string logFileName = null);


        /// <summary>
        /// 删除数据库
        /// </summary>
        void DropDataBase();

        /// <summary>
        /// 压缩数据库
        /// </summary>
        void ResizeDataBase();

        #endregion
    }
}
