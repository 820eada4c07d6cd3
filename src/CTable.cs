/*
 * Generic table of entities T that adds the ITable marker to Table<T>; CEntity uses ITable to tell
 * collection properties apart from columns.
 */
namespace BaseLibrary.CDataContext
{
    using BaseLibrary.CDataContext.CAttribute;
    using BaseLibrary.CDataContext.Base;

    public class CTable<T> : Table<T>, ITable
        where T : Entity, new()
    {
        public CTable() : base() { }

        public CTable(DataContext dc) : base(dc) { }
    }
}
