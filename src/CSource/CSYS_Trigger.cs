/*
 * Maps one row of the engine's trigger catalogue to an entity holding the trigger's name, its
 * table and its SQL text.
 */
using BaseLibrary.CDataContext.CAttribute;

namespace BaseLibrary.CDataContext.CSource
{
    /// <summary>
    /// The DataTable attribute gives the catalogue name and two labels; each property's DataColumn
    /// attribute gives its column name, type, length and nullability.
    /// </summary>
    [DataTable("sys_triggers", "触发器表", "系统定义")]
    public class CSYS_TRIGGER : CEntity
    {
        ///<summary>
        /// 触发器名称
        ///</summary>
        [DataColumn("TriggerName", typeof(string), 128, AllowNull = false, Description = "触发器名称")]
        public string TriggerName { get; set; }

        ///<summary>
        /// 表名
        ///</summary>
        [DataColumn("TableName", typeof(string), 128, AllowNull = false, Description = "表名")]
        public string TableName { get; set; }

        ///<summary>
        /// sql内容
        ///</summary>
        [DataColumn("Sql", typeof(string), 128, AllowNull = false, Description = "sql内容")]
        public string Sql { get; set; }
    }
}
