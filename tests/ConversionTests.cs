/*
 * Checks the conversions in ListHelper and its extension methods between object lists and
 * DataTables, and the mappings in DataTypeCover between .NET types, System.Data.DbType and each
 * engine's own type enumeration. Item mixes an int, a string and a nullable DateTime so that
 * column types and nulls can be checked in both directions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.Sqlite;
using MySqlConnector;
using NpgsqlTypes;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace BaseLibrary.CDataContext.Tests
{
    public class ConversionTests
    {
        public class Item
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public DateTime? Seen { get; set; }
        }

        /// <summary>
        /// The second item leaves Seen null, which must become DBNull in a table and null again in
        /// an object.
        /// </summary>
        private static readonly List<Item> items = new List<Item> { new Item { Id = 1, Name = "a", Seen = new DateTime(2020, 1, 2) }, new Item { Id = 2, Name = "b" } };

        [Fact]
        public void ListsAndDataTablesConvertBothWays()
        {
            DataTable typed = items.ToDataTable();
            // A DataColumn cannot hold Nullable<T>, so DateTime? becomes a DateTime column that
            // stores DBNull for missing values.
            Assert.Equal(typeof(DateTime), typed.Columns["Seen"].DataType);
            Assert.Equal(DBNull.Value, typed.Rows[1]["Seen"]);
            List<Item> back = typed.ToList<Item>();
            Assert.Equal(new object[] { 2, "b", null }, new object[] { back[1].Id, back[1].Name, back[1].Seen });

            // The cast selects the non-generic IList overload, which still gives one row per item.
            DataTable untyped = ListHelper.ToDataTable((System.Collections.IList)items);
            Assert.Equal(2, untyped.Rows.Count);
            // The names are passed as Name then Id but come out Id then Name, so the list picks
            // columns and the property order sets their order.
            DataTable some = ListHelper.ToDataTable(items, "Name", "Id");
            Assert.Equal(new[] { "Id", "Name" }, some.Columns.Cast<DataColumn>().Select(c => c.ColumnName));

            IList<Item> converted = ListHelper.ConvertTo<Item>(typed);
            Assert.Equal(new DateTime(2020, 1, 2), converted[0].Seen);
            // A null table yields null, not an empty list.
            Assert.Null(ListHelper.ConvertTo<Item>((DataTable)null));
            Assert.Equal("a", ListHelper.CreateItem<Item>(some.Rows[0]).Name);

            DataTable strings = ListHelper.ListToDataTable(items);
            // ListToDataTable stores every value as text: Id becomes a string column and 1 becomes
            // "1".
            Assert.Equal(new object[] { typeof(string), "1" }, new object[] { strings.Columns["Id"].DataType, strings.Rows[0]["Id"] });
            // An empty list yields a table with no columns at all.
            Assert.Empty(ListHelper.ListToDataTable(new List<Item>()).Columns);

            var wide = new DataTable();
            wide.Columns.Add("Id", typeof(long));
            wide.Rows.Add(5L);
            // A long column holding 5 still fills the int Id through both CreateItem and ToList,
            // so values are converted to the property type.
            Assert.Equal(new[] { 5, 5 }, new[] { ListHelper.CreateItem<Item>(wide.Rows[0]).Id, wide.ToList<Item>()[0].Id });
        }

        [Fact]
        public void TypesConvertForEachEngine()
        {
            // Nullable and enum types map by their underlying type: int? and DayOfWeek both give
            // Int32.
            Assert.Equal(new[] { DbType.Int32, DbType.Int32, DbType.Int32, DbType.Binary, DbType.String }, new[] { typeof(int), typeof(int?), typeof(DayOfWeek), typeof(byte[]), typeof(string) }.Select(t => t.ToDBType()));
            // UInt16 has no unsigned SQL Server counterpart and is widened to the signed Int.
            Assert.Equal(SqlDbType.Int, DbType.UInt16.ToSqlDBType());
            Assert.Equal(DbType.String, DataTypeCover.ToDbType(SqlDbType.NVarChar));
            // Oracle stores Boolean as Byte and widens UInt16 to Int32.
            Assert.Equal(new[] { OracleDbType.NVarchar2, OracleDbType.Byte, OracleDbType.Int32 }, new[] { DbType.String, DbType.Boolean, DbType.UInt16 }.Select(t => t.ToOracleType()));
            Assert.Equal(DbType.Int64, DataTypeCover.ToDbType(OracleDbType.Int64));
            Assert.Equal(MySqlDbType.Int32, DbType.Int32.ToMySqlType());
            Assert.Equal(DbType.String, DataTypeCover.ToDbType(MySqlDbType.VarChar));
            Assert.Equal(DbType.Int64, DataTypeCover.ToDbType(NpgsqlDbType.Bigint));
            // Method groups keep the SqliteType overload of ToDbType; Real maps to Double and
            // Integer to Int32.
            Assert.Equal(new[] { DbType.Double, DbType.Int32, DbType.String }, new[] { SqliteType.Real, SqliteType.Integer, SqliteType.Text }.Select(DataTypeCover.ToDbType));
            // ToType gives the CLR type: Currency becomes decimal and Xml, with no mapped type,
            // falls to DBNull.
            Assert.Equal(new[] { typeof(DateTime), typeof(decimal), typeof(DBNull) }, new[] { DbType.DateTime, DbType.Currency, DbType.Xml }.Select(DataTypeCover.ToType));
        }
    }
}
