#if COREPLUS
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Data.Sqlite;
using BaseLibrary.ClassLibrary.EAFLog;

namespace BaseLibrary.CDataContext.CSource
{
    public partial class SourceBySQLite
    {
        /// <summary>
        /// 将库备份成文件(SQLite在线备份)
        /// </summary>
        public bool Backup(string saveFile)
        {
            return Copy(DC.connConfig.ConnectionString, ConnectionChange(DC.connConfig.ConnectionString, saveFile));
        }

        /// <summary>
        /// 将备份文件还原到当前库(或newDataBase指定的库文件)
        /// </summary>
        public bool Revert(string backFilePath, string newDataBase = "", string s_DataSourcePath = "", string s_DataSourceLogPath = "")
        {
            string target = string.IsNullOrWhiteSpace(newDataBase) ? DC.connConfig.ConnectionString : ConnectionChange(DC.connConfig.ConnectionString, newDataBase);
            // The backup file is opened read-only, so a missing one fails instead of being created empty
            return Copy(new SqliteConnectionStringBuilder(ConnectionChange(DC.connConfig.ConnectionString, backFilePath)) { Mode = SqliteOpenMode.ReadOnly }.ToString(), target);
        }

        private bool Copy(string sourceConnectionString, string targetConnectionString)
        {
            try
            {
                using (var source = new SqliteConnection(sourceConnectionString))
                using (var target = new SqliteConnection(targetConnectionString))
                {
                    source.Open();
                    target.Open();
                    source.BackupDatabase(target);
                }
                return true;
            }
            catch (Exception ex)
            {
                DC.WriteLog(ex.Message, MsgType.Error);
                return false;
            }
        }

        /// <summary>
        /// 切换连接的数据库文件
        /// </summary>
        public string ConnectionChange(string connectionString, string newDataBaseName)
        {
            return new SqliteConnectionStringBuilder(connectionString) { DataSource = newDataBaseName }.ToString();
        }

        public List<Dictionary<string, object>> GetViewColumns(string ViewName)
        {
            return DC.GetList("select name as ColumnsName, type as ColumnsType from pragma_table_info({0})", ViewName);
        }

        public string[] GetViews()
        {
            return DC.GetList<string>("select name from sqlite_master where type='view' order by name").ToArray();
        }
    }
}
#endif
