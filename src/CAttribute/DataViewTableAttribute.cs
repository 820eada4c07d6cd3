/*
 * Marks a base table used by a view and records its join kind, whose enum values carry Description
 * texts; an unset Att_TableViewConection is None, the enum's zero value.
 */
using System.ComponentModel;

namespace BaseLibrary.CDataContext.CAttribute
{
    /// <summary>
    /// 视图所用的基表
    /// </summary>
    public class DataViewTableAttribute : BaseAttribute
    {
        public enum ETableViewConnection
        {

            [Description("默认")]
            None,
            [Description("左连接")]
            Left_Join,
            [Description("内连接")]

            Inner_Join,
            [Description("右连接")]
            Right_Join
        }


        /// <summary>
        /// 连接方式
        /// </summary>
        public ETableViewConnection Att_TableViewConection { get; set; }
    }
}
