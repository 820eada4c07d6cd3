/*
 * Adds Att_IsInDataBase to SqlSugar's column attribute as the inverse of IsIgnore, so setting one
 * changes the other.
 */
using SqlSugar;
using System.ComponentModel;

namespace BaseLibrary.CDataContext.CAttribute
{
    /// <summary>
    /// 列属性特性
    /// </summary>
    public class BaseAttribute : SugarColumn
    {
        /// <summary>
        /// 是否在数据库中存在
        /// </summary>
        [DefaultValue(true)]
        public virtual bool Att_IsInDataBase
        {
            get
            {
                return !IsIgnore;
            }
            set
            {
                IsIgnore = !value;
            }
        }
    }
}
