/*
 * One upgrade step for a version: SQL text or a delegate to run, a flag for checking all schema
 * first, and a flag for whether the step may be skipped. IDataContext keeps these keyed by int in
 * List_Update_Sql.
 */
using BaseLibrary.CDataContext.CSource;
using SqlSugar;
using System;

namespace BaseLibrary.CDataContext
{
    public class VersionSql
    {
        public VersionSql()
        {
        }

        /// <summary>
        /// 该版本要运行的Sql
        /// </summary>
        /// <param name="_Sql">要运行的SQL</param>
        /// <param name="_BeforeCheckAllSchema">运行SQL之前要不要优先检查所有数据架构更改</param>
        public VersionSql(string _Sql, bool _BeforeCheckAllSchema = false, bool _CanIgnore = false)
        {
            this.Sql = _Sql;
            this.BeforeCheckAllSchema = _BeforeCheckAllSchema;
            this.CanIgnore = _CanIgnore;
        }

        /// <summary>
        /// The delegate form leaves Sql null, and the SQL form leaves OnRun null.
        /// </summary>
        public VersionSql(Action updateRun, bool _BeforeCheckAllSchema = false, bool _CanIgnore = false)
        {
            this.BeforeCheckAllSchema = _BeforeCheckAllSchema;
            this.CanIgnore = _CanIgnore;
            this.OnRun = updateRun;
        }
        /// <summary>
        /// 执行的Sql
        /// </summary>
        public string Sql { get; set; }
        /// <summary>
        /// This DbType is SqlSugar's enum, because System.Data is not imported here. Neither
        /// constructor sets it.
        /// </summary>
        public DbType[] Provider { get; set; }
        /// <summary>
        /// 运行SQL之前要不要优先检查所有数据架构更改
        /// </summary>
        public bool BeforeCheckAllSchema { get; set; }
        /// <summary>
        /// 可不可以忽略该更新
        /// </summary>
        public bool CanIgnore { get; set; }

        /// <summary>
        /// 运行代码接口
        /// </summary>
        public Action OnRun { get; set; }
    }
}
