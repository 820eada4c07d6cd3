/*
 * Converts between ADO.NET DbType, the type enums of SQL Server, Oracle, MySQL, SQLite and
 * PostgreSQL, and CLR types. Most conversions create a throwaway provider parameter, set one type
 * property and read back the other, so the mapping is whatever that provider defines. A few cases
 * are overridden by hand before that. The SQLite mappings and the DbType-to-CLR mapping are
 * explicit switches, and CLR-to-DbType goes by the type's name.
 */
using System;
using System.Data;
using System.Reflection;
using Microsoft.Data.Sqlite;
using MySqlConnector;
using Npgsql;
using NpgsqlTypes;
using Oracle.ManagedDataAccess.Client;
using SqlDbType = System.Data.SqlDbType;
using SqlParameter = Microsoft.Data.SqlClient.SqlParameter;

namespace BaseLibrary.CDataContext
{
    public static class DataTypeCover
    {
        /// <summary>
        /// SQLite类型转换为DbType
        /// </summary>
        /// <param name="sqliteType"></param>
        /// <returns></returns>
        public static DbType ToDbType(SqliteType sqliteType)
        {
            // Any SQLite type outside the four listed falls back to String.
            switch (sqliteType)
            {
                case SqliteType.Blob:
                    return DbType.Binary;
                case SqliteType.Real:
                    return DbType.Double;
                case SqliteType.Integer:
                    // Integer maps to Int32, so an Int64 sent through ToSQLiteType comes back as
                    // Int32.
                    return DbType.Int32;
                case SqliteType.Text:
                    return DbType.String;
                default:
                    return DbType.String;
            }
        }

        /// <summary>
        /// dbtype转出SqlDbType类型
        /// </summary>
        /// <param name="dbType"></param>
        /// <returns></returns>
        public static SqlDbType ToSqlDBType(this DbType dbType)
        {
            //切换为sqlserver兼容模式时，转换为ushort类型为Int
            if (dbType == DbType.UInt16)
            {
                return SqlDbType.Int;
            }
            else
            {
                // For every other DbType, setting DbType on a SqlClient parameter makes it derive
                // the matching SqlDbType.
                var sqlType = new SqlParameter() { DbType = dbType };
                return sqlType.SqlDbType;
            }
        }

        /// <summary>
        /// dbtype转出OracleDbType类型
        /// </summary>
        /// <param name="dbType"></param>
        /// <returns></returns>
        public static OracleDbType ToOracleType(this DbType dbType)
        {
            // The parameter is only used in the default branch, where the provider derives the
            // Oracle type.
            var oracleType = new OracleParameter();
            switch (dbType)
            {
                case DbType.Boolean:
                    // Booleans travel to Oracle as a byte, which fits the 1/0 values the
                    // CreateCommand methods bind.
                    return OracleDbType.Byte;
                case DbType.Binary:

                    return OracleDbType.Blob;
                case DbType.UInt16:
                    return OracleDbType.Int32;
                case DbType.String:
                    // Strings are pinned to NVarchar2 instead of whatever the provider would
                    // derive.
                    return OracleDbType.NVarchar2;
                default:
                    oracleType.DbType = dbType;
                    return oracleType.OracleDbType;
            }
        }

        /// <summary>
        /// dbtype转出MySqlDbType类型
        /// </summary>
        /// <param name="dbType"></param>
        /// <returns></returns>
        public static MySqlDbType ToMySqlType(this DbType dbType)
        {
            // MySqlConnector derives MySqlDbType from DbType through the same parameter round
            // trip.
            var mySqlType = new MySqlParameter();
            mySqlType.DbType = dbType;
            return mySqlType.MySqlDbType;
        }

        /// <summary>
        /// 当前程序集，转化为Sqlite的类型
        /// </summary>
        /// <param name="dbType"></param>
        /// <returns></returns>
        internal static SqliteType ToSQLiteType(this DbType dbType)
        {
            // SQLite storage classes: text for strings and all date and time kinds, blob for
            // binary, Guid, Object and Xml, integer for booleans and whole numbers, real for
            // decimal and floating point. Any DbType not listed falls to Blob.
            switch (dbType)
            {
                case DbType.AnsiString:
                case DbType.Date:
                case DbType.DateTime:
                case DbType.String:
                case DbType.Time:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                case DbType.DateTime2:
                case DbType.DateTimeOffset:
                    return SqliteType.Text;
                case DbType.Binary:
                case DbType.Guid:
                case DbType.Object:
                case DbType.Xml:
                    return SqliteType.Blob;
                case DbType.Byte:
                case DbType.Boolean:
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                case DbType.SByte:
                case DbType.UInt16:
                case DbType.UInt32:
                case DbType.UInt64:
                case DbType.VarNumeric:
                    return SqliteType.Integer;
                case DbType.Decimal:
                case DbType.Double:
                case DbType.Single:
                    return SqliteType.Real;

                default:
                    // Any DbType not listed, such as Currency, is treated as a blob.
                    return SqliteType.Blob;
            }
        }

        /// <summary>
        /// 当前程序集，转化为PostgreSQL的类型
        /// </summary>
        /// <param name="dbType"></param>
        /// <returns></returns>
        internal static NpgsqlDbType ToPostgreSQLType(DbType dbType)
        {
            // Npgsql derives the PostgreSQL type from the DbType set here.
            var st = new NpgsqlParameter
            {
                DbType = dbType
            };
            return st.NpgsqlDbType;
        }

        /// <summary>
        /// 将SqlDbType类型转换为DbType类型
        /// </summary>
        /// <param name="sqlDbType"></param>
        /// <returns></returns>
        public static DbType ToDbType(SqlDbType sqlDbType)
        {
            // The four ToDbType overloads for provider enums run the round trip in reverse: they
            // set the provider type and read back DbType.
            var paramter = new Microsoft.Data.SqlClient.SqlParameter();
            paramter.SqlDbType = sqlDbType;
            return paramter.DbType;
        }

        /// <summary>
        /// 将OracleDbType类型转换为DbType类型
        /// </summary>
        /// <param name="oracleType"></param>
        /// <returns></returns>
        public static DbType ToDbType(OracleDbType oracleType)
        {
            var paramter = new OracleParameter();
            paramter.OracleDbType = oracleType;
            return paramter.DbType;
        }

        /// <summary>
        /// 将MySqlDbType类型转换为DbType类型
        /// </summary>
        /// <param name="mySqlType"></param>
        /// <returns></returns>
        public static DbType ToDbType(MySqlDbType mySqlType)
        {
            var paramter = new MySqlParameter();
            paramter.MySqlDbType = mySqlType;
            return paramter.DbType;
        }

        /// <summary>
        /// 将NpgsqlDbType类型转换为DbType类型
        /// </summary>
        /// <param name="PostgreSQLType"></param>
        /// <returns></returns>
        public static DbType ToDbType(NpgsqlDbType PostgreSQLType)
        {
            var paramter = new NpgsqlParameter();
            paramter.NpgsqlDbType = PostgreSQLType;
            return paramter.DbType;
        }

        /// <summary>
        /// 将System.Type转换成DbType类型
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static DbType ToDBType(this Type type)
        {
            // Nullable types are unwrapped first, so int? is mapped as Int32.
            if (type.IsGenericType &&
                type.GetGenericTypeDefinition() == typeof(Nullable<>))
            {
                type = type.GetGenericArguments()[0];
            }

            if (type.IsEnum)
            {
                // Every enum maps to Int32, whatever its underlying integer type.
                return DbType.Int32;
            }

            // byte[] is handled separately because its name, "Byte[]", is not a DbType member.
            if (type == typeof(byte[]))
            {
                return DbType.Binary;
            }

            // Other types are looked up by their simple CLR name: Int32 gives DbType.Int32, String
            // gives DbType.String, Guid gives DbType.Guid. This works only where the CLR name
            // matches a DbType member name.
            return BaseLibrary.ClassLibrary.EnumEx.GetValue<DbType>(type.Name);
        }

        /// <summary>
        /// 将枚举类型转换为类型
        /// </summary>
        /// <param name="dbType"></param>
        /// <returns></returns>
        public static Type ToType(DbType dbType)
        {
            // DBNull is the result for any DbType with no case below, such as DateTimeOffset or
            // Xml.
            Type type = typeof(DBNull);
            switch (dbType)
            {
                case DbType.UInt64:
                    type = typeof(ulong);
                    break;
                case DbType.Int64:
                    type = typeof(long);
                    break;
                case DbType.Int32:
                    type = typeof(int);
                    break;
                case DbType.UInt32:
                    type = typeof(uint);
                    break;
                case DbType.UInt16:
                    type = typeof(ushort);
                    break;
                case DbType.Int16:
                    type = typeof(short);
                    break;
                case DbType.Single:
                    type = typeof(float);
                    break;
                case DbType.Double:
                    type = typeof(double);
                    break;
                // Currency, Decimal and VarNumeric all map to decimal.
                case DbType.Currency:
                case DbType.Decimal:
                case DbType.VarNumeric:
                    type = typeof(decimal);
                    break;
                case DbType.Date:
                case DbType.DateTime:
                case DbType.Time:
                // All four date and time kinds map to DateTime, so the Date, DateTime, Time and
                // DateTime2 distinction is lost.
                case DbType.DateTime2:
                    type = typeof(DateTime);
                    break;
                case DbType.AnsiString:
                case DbType.String:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                    type = typeof(string);
                    break;
                case DbType.SByte:
                    type = typeof(sbyte);
                    break;
                case DbType.Byte:
                    type = typeof(byte);
                    break;
                case DbType.Boolean:
                    type = typeof(bool);
                    break;
                case DbType.Binary:
                    type = typeof(byte[]);
                    break;
                case DbType.Object:
                    type = typeof(object);
                    break;
                case DbType.Guid:
                    type = typeof(Guid);
                    break;
            }

            return type;
        }
    }
}
