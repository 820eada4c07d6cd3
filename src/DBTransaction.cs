/*
 * Opens a SqlSugar client's connection and begins an ADO.NET transaction on it, and every command
 * it creates is enlisted in that transaction. Commit and Rollback both mark the transaction as
 * finished. Dispose rolls back only when neither was called, then disposes the client. The
 * placeholder overload of CreateCommand uses the same scheme as DBConn and can be run directly
 * through CreateRunCommandCreateCommand. When constructed with a null client, DBConn and ITran
 * stay null, and Commit and Rollback return without doing anything.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using SqlSugar;
using Oracle.ManagedDataAccess.Client;
using BaseLibrary.ClassLibrary;

namespace BaseLibrary.CDataContext
{
    public class DBTransaction : IDisposable
    {
        /// <summary>
        /// 判断当前事物是否已经执行过
        /// </summary>
        private Boolean isRund = false;

        /// <summary>
        /// 数据库连接
        /// </summary>
        public ISqlSugarClient DBConn;

        /// <summary>
        /// 事务
        /// </summary>
        public IDbTransaction ITran;

        /// <summary>
        /// 初始化对象
        /// </summary>
        /// <param name="_dbConn">数据库连接</param>
        public DBTransaction(ISqlSugarClient _dbConn)
        {
            // A null client leaves the object without a connection or transaction, and Dispose
            // then has nothing to dispose.
            if (_dbConn == null) { return; }
            this.DBConn = _dbConn;
            // The connection must be open before BeginTransaction is called on it.
            this.DBConn.Open();
            this.ITran = _dbConn.Ado.Connection.BeginTransaction();
        }

        /// <summary>
        /// 事务回滚
        /// </summary>
        public void Rollback()
        {
            // The finished flag is set before the null check, so Dispose will not try a second
            // rollback even when no transaction exists.
            isRund = true;

            if (ITran == null)
            {
                return;
            }
            ITran.Rollback();
        }

        /// <summary>
        /// 提交事务
        /// </summary>
        public void Commit()
        {
            // Marking the transaction finished here keeps Dispose from rolling back work that has
            // been committed.
            isRund = true;
            if (ITran == null)
            {
                return;
            }

            ITran.Commit();
        }

        public IDbCommand CreateCommand()
        {
            var r = DBConn.Ado.Connection.CreateCommand();
            // Commands must carry the transaction. SqlClient, for one, refuses to execute a
            // command on a connection with a pending transaction unless the command is enlisted.
            r.Transaction = ITran;
            return r;
        }

        /// <summary>
        /// 通过数据库连接和事物创建命令对象
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="param">sql语句需要的参数</param>
        /// <returns>命令对象</returns>
        public IDbCommand CreateCommand(string sql, params object[] param)
        {
            // Same placeholder scheme as DBConn.CreateCommand: each distinct {n} takes param[n].
            var r = CreateCommand();
            int[] indexs = (from Match c in Regex.Matches(sql, "[{]+[0-9]+[}]") select new { index = DataConver.ToInt(Regex.Replace(c.Value, "[{}]", ""), 0) }).OrderBy(c => c.index).Select(c => c.index).ToArray();

            List<int> trueIndexs = new List<int>();
            for (int i = 0; i < indexs.Length; i++)
            {
                if (trueIndexs.IndexOf(indexs[i]) < 0)
                {
                    trueIndexs.Add(indexs[i]);
                }
            }
            for (int i = 0; i < trueIndexs.Count; i++)
            {
                string key = "";
                try
                {
                    key = "value" + trueIndexs[i].ToString();
                    // As in DBConn, the parameter type and prefix come from the client's
                    // configured database type: @ for SQL Server and the default case, : for
                    // Oracle.
                    switch (this.DBConn.CurrentConnectionConfig.DbType)
                    {
                        case SqlSugar.DbType.SqlServer:
                            {
                                key = "@" + key;
                                SqlParameter parm = new SqlParameter(key, param[trueIndexs[i]]);
                                r.Parameters.Add(parm);
                            }
                            break;

                        case SqlSugar.DbType.Oracle:
                            {
                                key = ":" + key;
                                object value = param[trueIndexs[i]];
                                // Booleans become 1 or 0 for Oracle, matching the Byte mapping in
                                // DataTypeCover.ToOracleType.
                                if (value is bool) { value = DataConver.ToBool(value, false) == true ? 1 : 0; }
                                OracleParameter parm = new OracleParameter(key, value);
                                r.Parameters.Add(parm);
                            }
                            break;
                        default:
                            {
                                key = "@" + key;
                                var parameter = r.CreateParameter();
                                parameter.ParameterName = key;
                                parameter.Value = param[trueIndexs[i]];
                                r.Parameters.Add(parameter);
                            }
                            break;
                    }
                    // Every occurrence of the placeholder is rewritten, so a repeated {n} reuses
                    // one parameter.
                    sql = sql.Replace("{" + trueIndexs[i].ToString() + "}", key);
                }
                catch (Exception ex) { throw new Exception(string.Format("{0}\r\n{1}\r\n{2}", ex.Message, trueIndexs[i].ToString(), param[trueIndexs[i]])); }
            }
            r.CommandText = sql;
            return r;
        }

        public IDbCommand CreateCommand(string sql, IDbDataParameter[] param)
        {
            // Starting from the parameterless CreateCommand makes the copied parameters run inside
            // this transaction.
            IDbCommand cmd = CreateCommand();
            cmd.CommandText = sql;
            foreach (var item in param)
            {
                var cloneItem = cmd.CreateParameter();
                cloneItem.DbType = item.DbType;
                cloneItem.Direction = item.Direction;
                cloneItem.ParameterName = item.ParameterName;
                cloneItem.Precision = item.Precision;
                cloneItem.Scale = item.Scale;
                cloneItem.Size = item.Size;
                cloneItem.SourceColumn = item.SourceColumn;
                cloneItem.SourceVersion = item.SourceVersion;
                cloneItem.Value = item.Value;
                cmd.Parameters.Add(cloneItem);
            }
            // Unlike the placeholder overload, this one raises the timeout to the largest int.
            cmd.CommandTimeout = int.MaxValue;
            return cmd;
        }

        /// <summary>
        /// 通过数据库连接和事物创建命令对象
        /// </summary>
        /// <param name="sql">sql语句</param>
        /// <param name="param">sql语句需要的参数</param>
        /// <returns>命令对象</returns>
        public int CreateRunCommandCreateCommand(string sql, params object[] param)
        {
            // Builds the command from placeholders, executes it inside the transaction and
            // disposes it, returning the row count the provider reports.
            using (IDbCommand cmd = this.CreateCommand(sql, param))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Calling Dispose after Commit leaves the committed work alone, because the finished flag
        /// skips the rollback.
        /// </summary>
        public void Dispose()
        {
            // Work that was never committed or rolled back is rolled back here; the client is
            // disposed even when that rollback throws.
            try { if (this.isRund == false) { this.Rollback(); } }
            finally { if (this.DBConn != null) { this.DBConn.Dispose(); } }
        }
    }
}
