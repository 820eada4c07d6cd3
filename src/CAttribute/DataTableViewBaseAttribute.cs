/*
 * Base attribute for tables and views. It holds the object name (Att_Name, which
 * TableView<T>.TableName returns), an optional Schema, an Att_IsInDataBase flag and a list of
 * column attributes.
 */
using System;

namespace BaseLibrary.CDataContext.CAttribute
{
    /// <summary>
    /// 表视图特性
    /// </summary>
    public class DataTableViewBaseAttribute : Attribute
    {
        /// <summary>
        /// 是否在数据库中存在
        /// </summary>
        public virtual bool Att_IsInDataBase
        {
            get
            {
                return _IsInDataBase;
            }
            set
            {
                _IsInDataBase = value;
            }
        }
        public string Schema { get; set; }



        /// <summary>
        /// 视图名(或表名)
        /// </summary>
        public string Att_Name { get; set; }

        /// <summary>
        /// Defaults to true, so a table or view counts as existing in the database unless set
        /// otherwise.
        /// </summary>
        private bool _IsInDataBase = true;

        /// <summary>
        /// 列(视图推荐)
        /// </summary>
        public System.Collections.Generic.List<ColumnAttribute> ListColumns = new System.Collections.Generic.List<ColumnAttribute>();
    }
}
