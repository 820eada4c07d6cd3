/*
 * Plain holders that pair a table's database name and optional schema with its columns' names and
 * database names.
 */
namespace BaseLibrary.CDataContext
{
    public class LocalTable
    {
        public string TableNameInDB { get; set; } = null!;

        public string? TableSchema { get; set; }

        public LocalColumn[] localColumns { get; set; } = new LocalColumn[0];
    }

    public class LocalColumn
    {
        public string ColumnName { get; set; } = null!;

        public string ColumnNameInDB { get; set; } = null!;
    }
}
