using System;
using System.Data;

namespace BaseLibrary.CDataContext
{
    /// <summary>
    /// 这是用于传参的实体
    /// </summary>
    [Serializable]
    public class Parameter
    {
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="pName">参数名</param>
        /// <param name="direction">参数类型：默认为输出</param>
        public Parameter(string pName, ParameterDirection direction = ParameterDirection.Output)
        {
            // Value is left unset, for a parameter the call fills in.
            this.Name = pName;
            this.Direction = direction;
        }
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="pName">参数名</param>
        /// <param name="pValue">参数值</param>
        /// <param name="direction">参数类型：默认为输入</param>
        public Parameter(string pName, object pValue, ParameterDirection direction = ParameterDirection.Input) : this(pName, ParameterDirection.Input)
        {
            // The Input direction from the chained constructor is always replaced here by the
            // argument, which itself defaults to Input.
            this.Value = pValue;
            this.Direction = direction;
        }
        /// <summary>
        /// 参数类型
        /// </summary>
        public ParameterDirection Direction { get; set; }
        /// <summary>
        /// 参数名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 参数值
        /// </summary>
        public object Value { get; set; }
    }
}
