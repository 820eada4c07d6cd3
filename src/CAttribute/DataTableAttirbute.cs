namespace BaseLibrary.CDataContext.CAttribute
{
    using System;

    /// <summary>
    /// 数据库表的特性
    /// </summary>
    public class DataTableattirbute : DataTableViewBaseAttribute
    {
        /// <summary>
        /// 类型
        /// </summary>
        internal Type Type { get; set; }
        /// <summary>
        /// 扩展属性
        /// </summary>
        public string Extended_Property { get; set; }
    }
}
