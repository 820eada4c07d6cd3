/*
 * Describes one parameter of a SQL procedure or function: its name, length, general DbType (String
 * by default), provider types for SQL Server, Oracle and MySQL, its direction (Input by default)
 * and a default value.
 */
using System.Data;

namespace BaseLibrary.CDataContext.CAttribute
{
    /// <summary>
    /// SQL参数特性
    /// </summary>
    public class SqlModuleParamAttribute : BaseAttribute
    {
        /// <summary>
        /// 列
        /// </summary>
        public string Att_Name { get; set; }

        /// <summary>
        /// 数据长度
        /// </summary>
        public int Att_DataLength
        {
            get
            {
                return _DataLength;
            }
            set
            {
                _DataLength = value;
            }
        }

        /// <summary>
        /// 类型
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
        /// SqlServer参数类型
        /// </summary>
        public SqlDbType Att_DataType_SqlServer { get; set; }
        /// <summary>
        /// Oracle参数类型
        /// </summary>
        public Oracle.ManagedDataAccess.Client.OracleDbType Att_DataType_Oracle { get; set; }
        /// <summary>
        /// Unlike the column attribute, these provider types are plain properties that are not
        /// derived from Att_DataType; when unset, each holds its enum's zero value.
        /// </summary>
        public MySqlConnector.MySqlDbType Att_DataType_MySql { get; set; }



        public ParameterDirection Att_Direction
        {
            get
            {
                return _Att_Direction;
            }
            set
            {
                _Att_Direction = value;
            }
        }


        /// <summary>
        /// Typed as object, so any value can be stored; nothing here converts it to Att_DataType.
        /// </summary>
        public object Att_DefultValue { get; set; }

        private int _DataLength;
        private DbType _DataType = DbType.String;
        private ParameterDirection _Att_Direction = System.Data.ParameterDirection.Input;
    }
}
