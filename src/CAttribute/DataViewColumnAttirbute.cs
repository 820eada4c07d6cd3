/*
 * Column attribute for view columns that records the source table or view and its source column;
 * GetSchema returns a new, empty base attribute on each call.
 */
namespace BaseLibrary.CDataContext.CAttribute
{
    public class DataViewColumnAttirbute : ColumnAttribute
    {
        internal virtual DataTableViewBaseAttribute GetSchema()
        {
            return new DataTableViewBaseAttribute();
        }


        /// <summary>
        /// 来源表或视图名
        /// </summary>
        public string Att_OwnerTableOrViewName { get; set; }

        /// <summary>
        /// 来源表或视图的列
        /// </summary>
        public string Att_OwnerColumnName { get; set; }
    }
}
