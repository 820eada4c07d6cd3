/*
 * Plain holder for a trigger's name and the name of its related table; it has no behaviour of its
 * own.
 */
namespace BaseLibrary.CDataContext
{
    using BaseLibrary.CDataContext.CAttribute;
    using System.Linq.Expressions;


    public class CTrigger
    {

        #region 属性
        /// <summary>
        /// 触发器名称
        /// </summary>
        public string Trigger_Name { get; set; }

        /// <summary>
        /// 触发器相关的表
        /// </summary>
        public string TableTable { get; set; }
        #endregion
    }
}
