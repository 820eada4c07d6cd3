using BaseLibrary.CDataContext.CAttribute;

namespace BaseLibrary.CDataContext.CSource
{
    /// <summary>
    /// One row per table column. ColumnDataLength and DecimalDigit are non-nullable ints although
    /// their columns allow null, so a null reads as 0. PrimaryKeyName, DF_Name and Indexes_Name
    /// hold names rather than flags; an empty value means the column has no such key, default
    /// constraint or index. The DataColumn attributes only describe the catalogue's columns (DF_Name's
    /// is "DF_ColumnName"); every engine's catalogue SQL aliases them to the property names, and the
    /// rows are read by those. IsIndentity keeps its spelling because the SQL aliases to it.
    /// </summary>
    [DataTable("sys_columns", "系统列表", "系统定义")]
    public class CSYS_TableColumn : CEntity
    {
        ///<summary>
        /// 表名
        ///</summary>
        [DataColumn("TableName", typeof(string), 128, AllowNull = false, Description = "表名")]
        public string TableName { get; set; }

        ///<summary>
        /// 列名
        ///</summary>
        [DataColumn("ColumnName", typeof(string), 128, AllowNull = false, Description = "列名")]
        public string ColumnName { get; set; }

        ///<summary>
        /// 列类型
        ///</summary>
        [DataColumn("ColumnDataType", typeof(string), AllowNull = true, Description = "列名")]
        public string ColumnDataType { get; set; }

        ///<summary>
        /// 列长度
        ///</summary>
        [DataColumn("ColumnDataLength", typeof(int), AllowNull = true, Description = "列名")]
        public int ColumnDataLength { get; set; }

        ///<summary>
        /// 小数位数
        ///</summary>
        [DataColumn("DecimalDigit", typeof(int), AllowNull = true, Description = "小数位数")]
        public int DecimalDigit { get; set; }

        ///<summary>
        /// 允许为空
        ///</summary>
        [DataColumn("IsNullAble", typeof(bool), AllowNull = false, Description = "允许为空")]
        public bool IsNullAble { get; set; }

        ///<summary>
        /// 是标识列
        ///</summary>
        [DataColumn("IsIndentity", typeof(bool), AllowNull = false, Description = "是标识列")]
        public bool IsIndentity { get; set; }

        ///<summary>
        /// 是主键
        ///</summary>
        [DataColumn("PrimaryKeyName", typeof(string), 128, AllowNull = true, Description = "是主键")]
        public string PrimaryKeyName { get; set; }

        ///<summary>
        /// 是索引
        ///</summary>
        [DataColumn("DF_ColumnName", typeof(string), 128, AllowNull = true, Description = "是索引")]
        public string DF_Name { get; set; }

        ///<summary>
        /// 是索引
        ///</summary>
        [DataColumn("Indexes_Name", typeof(string), 128, AllowNull = true, Description = "是索引名")]
        public string Indexes_Name { get; set; }

        ///<summary>
        /// 默认值
        ///</summary>
        [DataColumn("DefaultValue", typeof(string), AllowNull = true, Description = "默认值")]
        public string DefaultValue { get; set; }

        ///<summary>
        /// 扩展属性
        ///</summary>
        [DataColumn("Extended_Property", typeof(string), AllowNull = true, Description = "扩展属性")]
        public string Extended_Property { get; set; }
    }
}
