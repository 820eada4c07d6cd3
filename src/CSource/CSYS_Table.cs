using BaseLibrary.CDataContext.CAttribute;

namespace BaseLibrary.CDataContext.CSource
{
    /// <summary>
    /// Maps the engine's table catalogue. The DataTable and DataColumn attributes only describe the
    /// catalogue's columns ("name", "user_name"); every engine's catalogue SQL aliases them to the
    /// property names, and the rows are read by those.
    /// </summary>
    [DataTable("sys_tables", "系统表", "系统定义")]
    public class CSYS_Table : CEntity
    {
        ///<summary>
        /// 表名
        ///</summary>
        [DataColumn("name", typeof(string), 255, AllowNull = false, Description = "表名")]
        public string TableName { get; set; }

        ///<summary>
        /// 用户名
        ///</summary>
        [DataColumn("user_name", typeof(string), 255, AllowNull = false, Description = "用户名")]
        public string SchemaName { get; set; }
    }
}
