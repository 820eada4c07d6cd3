/*
 * Wraps a SqlSugar client with a timestamp that marks it as running, and builds ADO.NET commands
 * on the client's underlying connection. One CreateCommand overload turns {n} placeholders into
 * provider-named parameters filled from a positional argument array. The other copies prepared
 * parameters onto a fresh command. Dispose() only clears the running mark; the connection is
 * closed and disposed only through Dispose(true).
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using BaseLibrary.ClassLibrary;
using SqlSugar;
using Oracle.ManagedDataAccess.Client;

namespace BaseLibrary.CDataContext
{
    /// <summary>
    /// 数据库连接
    /// </summary>
    public class DBConn : IDisposable
    {
        /// <summary>
        /// Every command built here comes from Conn.Ado.Connection, so Conn must be set before
        /// either CreateCommand overload is called.
        /// </summary>
        public ISqlSugarClient Conn { get; set; }
        /// <summary>
        /// IsRunning is derived from StartRunTime: setting it to true stamps the current time, and
        /// setting it to false clears the stamp so the getter returns false.
        /// </summary>
        public bool IsRunning { get { return StartRunTime.HasValue; } set { if (value == true) { this.StartRunTime = DateTime.Now; } else { this.StartRunTime = null; } } }
        public DateTime? StartRunTime { get; set; }

        public void Dispose()
        {
            // The parameterless form leaves Conn open and only marks this wrapper as no longer
            // running.
            this.Dispose(false);
        }
        public void Dispose(bool isCloseConn)
        {
            if (isCloseConn == true && Conn != null)
            {
                // Errors from Close or Dispose are swallowed, so IsRunning is still cleared below.
                try { this.Conn.Close(); this.Conn.Dispose(); } catch { }
            }
            this.IsRunning = false;
        }

        public IDbCommand CreateCommand(string sql, params object[] param)
        {
            var r = Conn.Ado.Connection.CreateCommand();
            // Collects the number inside each {n} placeholder and sorts the numbers ascending. For
            // "a={2} or b={0} or c={2}" this yields [0, 2, 2].
            int[] indexs = (from Match c in Regex.Matches(sql, "[{]+[0-9]+[}]") select new { index = DataConver.ToInt(Regex.Replace(c.Value, "[{}]", ""), 0) }).OrderBy(c => c.index).Select(c => c.index).ToArray();

            // Removes duplicates while keeping the sorted order, so [0, 2, 2] becomes [0, 2] and a
            // repeated placeholder binds a single parameter.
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

                    // The parameter class and name prefix follow the client's configured database
                    // type.
                    switch (Conn.CurrentConnectionConfig.DbType)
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
                                // Oracle receives booleans as 1 or 0.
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
                    // Replaces every occurrence of this placeholder, so "{2}" becomes "@value2"
                    // (or ":value2" on Oracle) each place it appears. "{1}" cannot match inside
                    // "{10}" because the closing brace must follow the digit directly.
                    sql = sql.Replace("{" + trueIndexs[i].ToString() + "}", key);
                }
                catch (Exception ex) { throw new Exception(string.Format("{0}\r\n{1}\r\n{2}", ex.Message, trueIndexs[i].ToString(), param[trueIndexs[i]])); }
            }
            // CommandText is assigned only after all placeholders have been rewritten.
            r.CommandText = sql;
            return r;
        }

        /// <summary>
        /// Does no placeholder rewriting; the SQL is used as given.
        /// </summary>
        public IDbCommand CreateCommand(string sql, IDbDataParameter[] param)
        {
            IDbCommand cmd = Conn.Ado.Connection.CreateCommand();
            cmd.CommandText = sql;
            foreach (var item in param)
            {
                // Each parameter is rebuilt field by field through this command's own
                // CreateParameter, so no caller's parameter object ends up in this command's
                // collection.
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
            // The timeout is set to the largest int in seconds here, while the object-array
            // overload keeps the provider default.
            cmd.CommandTimeout = int.MaxValue;
            return cmd;
        }
    }
}
