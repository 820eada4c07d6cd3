using System.Collections.Generic;

namespace BaseLibrary.CDataContext.CAttribute
{
    /// <summary>
    /// SQL脚本特性
    /// </summary>
    public class SqlModuleAttribute : BaseAttribute
    {
        /// <summary>
        /// Whether the module is created as a stored procedure or a function.
        /// </summary>
        public enum _SqlModuleType
        {
            Procedure,
            FUNCTION
        }

        /// <summary>
        /// 脚本类型
        /// </summary>
        public _SqlModuleType SqlModuleType { get; set; }

        /// <summary>
        /// 列表
        /// </summary>
        public List<SqlModuleParamAttribute> List_Param = new List<SqlModuleParamAttribute>();

        /// <summary>
        /// 模块名称
        /// </summary>
        public string Att_Name { get; set; }

        /// <summary>
        /// 模块脚本
        /// @p1 xx
        /// @p2 xx
        /// begin 
        /// >= <= Count(*)
        /// end
        /// </summary>
        public string Module_sql { get; set; }

        /// <summary>
        /// 模块脚本
        /// @p1 xx
        /// @p2 xx
        /// begin 
        /// >= <= Count(*)
        /// end
        /// </summary>
        public string Module_SqlInSqlServer { get; set; }

        /// <summary>
        /// 模块脚本
        /// @p1 xx
        /// @p2 xx
        /// begin 
        /// >= <= Count(*)
        /// end
        /// </summary>
        public string Module_SqlInOracle { get; set; }
        /// <summary>
        /// 模块脚本
        /// @p1 xx
        /// @p2 xx
        /// begin 
        /// >= <= Count(*)
        /// end
        /// </summary>
        public string Module_SqlMySql { get; set; }
    }
}
