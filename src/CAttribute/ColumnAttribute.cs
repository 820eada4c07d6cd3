/*
 * Column attribute built on SqlSugar's column metadata. It adds a column name, a value format
 * string, a general DbType (String by default) and an index. Att_DataSourceColumnName reads and
 * writes SqlSugar's ColumnName.
 */
using System.Data;

namespace BaseLibrary.CDataContext.CAttribute
{

    /// <summary>
    /// 列属性特性
    /// </summary>
    public class ColumnAttribute : BaseAttribute
    {
        /// <summary>
        /// 列名
        /// </summary>
        public string Att_Column
        {
            get
            {
                return _Column;
            }
            set
            {
                _Column = value;
            }
        }

        /// <summary>
        /// 取值表达式
        /// </summary>
        public string Att_ValueFormat
        {
            get
            {
                return _ValueFormat;
            }
            set
            {
                _ValueFormat = value;
            }
        }

        /// <summary>
        /// 数据源对应列名
        /// </summary>
        public string Att_DataSourceColumnName
        {
            get
            {
                // With an empty or whitespace ColumnName, this copies Att_Column into ColumnName
                // through the setter, so reading changes state. With Att_Column "Name" and no
                // ColumnName, it returns "Name" and keeps it.
                if (string.IsNullOrWhiteSpace(ColumnName))
                {
                    Att_DataSourceColumnName = Att_Column;
                }

                return ColumnName;
            }
            set
            {
                this.ColumnName = value;
            }
        }
        /// <summary>
        /// 列的数据类型
        /// </summary>
        public DbType Att_DataType
        {
            get
            {
                return _DataType;
            }
            set
            {
                _DataType = value;
            }
        }

        /// <summary>
        /// 索引
        /// </summary>
        public int ColumnIndex { get; set; }

        /// <summary>
        /// Empty rather than null, so the fallback above gives an empty name when neither name is
        /// set.
        /// </summary>
        private string _Column = "";
        private string _ValueFormat = "";
        private DbType _DataType = DbType.String;
    }
}
