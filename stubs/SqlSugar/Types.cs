// Stands in for SqlSugar, which no package registry here serves: only the members that
// BaseLibrary.CDataContext calls, written from those callers.
using System;
using System.Reflection;

namespace SqlSugar
{
    public enum DbType
    {
        MySql,
        SqlServer,
        Sqlite,
        Oracle,
        PostgreSQL,
        Custom
    }

    public enum DbObjectType
    {
        Table,
        View,
        All
    }

    /// <summary>Maps a property to a column.</summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Class, Inherited = true)]
    public class SugarColumn : Attribute
    {
        public string ColumnName { get; set; }
        public bool IsIgnore { get; set; }
        public bool IsPrimaryKey { get; set; }
        public bool IsIdentity { get; set; }
        public int Length { get; set; }
    }

    public class ConnectionConfig
    {
        public DbType DbType { get; set; }
        public string ConnectionString { get; set; }
        public bool IsAutoCloseConnection { get; set; }
        public ConfigureExternalServices ConfigureExternalServices { get; set; }
    }

    public class ConfigureExternalServices
    {
        /// <summary>Called for each property the client maps to a column.</summary>
        public Action<PropertyInfo, EntityColumnInfo> EntityService { get; set; }
    }

    public class EntityColumnInfo
    {
        public bool IsPrimarykey { get; set; }
        public bool IsNullable { get; set; }
        public string EntityName { get; set; }
        public string DataType { get; set; }
    }

    public class DbTableInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public DbObjectType DbObjectType { get; set; }
    }

    public class DbColumnInfo
    {
        public string DbColumnName { get; set; }
        public string DataType { get; set; }
    }

    public interface IDeleteable<T> { }

    public interface IUpdateable<T> { }
}
