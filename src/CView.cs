/*
 * Read-only view over entities T that loads rows through its DataContext with a select built from
 * the schema's table name. GetData refills the cached List_Values, GetTable loads only when that
 * cache is empty, and Reader passes each row to a callback without caching.
 */
namespace BaseLibrary.CDataContext
{
    using BaseLibrary.CDataContext.CAttribute;
    using BaseLibrary.CDataContext.Base;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq.Expressions;

    public class CView<T> : View<T>, IView where T : Entity, new()
    {
        public CView()
        {

        }

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="s_where"></param>
        /// <param name="s_order"></param>
        /// <returns></returns>
        public IEnumerable<T> GetData(string s_where = null, string s_order = null)
        {
            // Without a context nothing can be queried, and null is returned rather than an empty
            // list.
            if (this.DC == null)
            {
                return null;
            }
            this.Clear();

            DataTableViewBaseAttribute schema = this.DC.GetSchema(typeof(T));
            lock (this.List_Values)
            {
                // Filter and order text are appended as given: s_where "Age > 3" and s_order
                // "Name" on table Person give "select * from Person  where Age > 3  order by
                // Name".
                this.List_Values.AddRange(this.DC.GetList<T>(string.Format("select * from {0} {1} {2}", schema.Att_Name, string.IsNullOrWhiteSpace(s_where) ? "" : " where " + s_where, string.IsNullOrWhiteSpace(s_order) ? "" : " order by " + s_order)));
            }

            return this.List_Values;

        }



        /// <summary>
        /// 获取Table
        /// </summary>
        /// <param name="s_where"></param>
        /// <param name="s_order"></param>
        /// <returns></returns>
        public CView<T> GetTable(string s_where = null, string s_order = null)
        {
            // Filters apply only on the first load; once rows are cached, later arguments are
            // ignored until the cache is cleared.
            if (this.Length == 0)
            {
                this.GetData(s_where, s_order);
            }
            return this;

        }

        /// <summary>
        /// 从数据库中读数据,不存入缓存中
        /// </summary>
        /// <param name="back"></param>
        /// <param name="s_where"></param>
        /// <param name="s_order"></param>
        public void Reader(Action<T> back, string s_where = null, string s_order = null)
        {
            if (this.DC == null)
            {
                return;
            }
            DataTableViewBaseAttribute schema = this.DC.GetSchema(typeof(T));

            // Rows go straight to the callback and never reach List_Values.
            if (schema != null)
            {
                this.DC.Reader<T>(back, string.Format("select * from {0} {1} {2}", schema.Att_Name, string.IsNullOrWhiteSpace(s_where) ? "" : " where " + s_where, string.IsNullOrWhiteSpace(s_order) ? "" : " order by " + s_order));
            }
        }
    }
}
