/*
 * Holds one entity type's rows in an in-memory list cache and hands query methods such as Where,
 * Count and Pager to a new Queryable<T> built from the data context and this view. ToTable loads
 * the cache once through CacheRefresh. When ContinueTimeOut is positive, a timer keeps calling
 * CacheRefresh, which after the first load reloads rows through the data context's matching field
 * and, for ITable instances, keeps entities whose status is pending. The schema is found lazily,
 * by reflection on a T instance, once DC is set. List_Values is shared between callers and the
 * timer, and list-changing methods and snapshots lock it.
 */
using BaseLibrary.CDataContext.CAttribute;
using BaseLibrary.ClassLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
namespace BaseLibrary.CDataContext.Base
{


    public class TableView<T> : IView<T>
        where T : Entity, new()
    {
        /// <summary>
        /// Zero means the cache is loaded once and never refreshed by the timer. A positive value
        /// is multiplied by 1000 to become the timer's Interval, so 30 gives 30000.
        /// </summary>
        public uint ContinueTimeOut { get; set; }
        /// <summary>
        /// Resolved lazily by GetSchema and kept once non-null; it stays null while DC is null.
        /// </summary>
        DataTableViewBaseAttribute schema;

        /// <summary>
        /// 获取表名(表格中/视图中)
        /// </summary>
        internal string TableName
        {
            get
            {
                // Null until DC is set, because GetSchema cannot resolve the schema without a data
                // context.
                return GetSchema()?.Att_Name;
            }
        }

        /// <summary>
        /// MinValue marks the cache as never read. Loads and local adds stamp the current time, and
        /// ToTable checks this when ContinueTimeOut is positive.
        /// </summary>
        protected DateTime _readDateTime = DateTime.MinValue;
        /// <summary>
        /// Started by ToTable only when ContinueTimeOut is positive, with CacheRefresh as its
        /// callback.
        /// </summary>
        readonly CTimer timer_Cache = new CTimer() { Interval = 1000 };
        /// <summary>
        /// True until the first successful full load; Clear sets it back so the next ToTable loads
        /// again through ToList.
        /// </summary>
        bool beginRead = true;

        public TableView()
        {
            // Runs before the DataContext constructor assigns DC, so it yields null here and the
            // schema is resolved on a later GetSchema call.
            schema = GetSchema();
        }


        /// <summary>
        /// 数据上下文
        /// </summary>
        public DataContext DC;


        public TableView(DataContext dc)
            : this()
        {
            DC = dc;
        }
        /// <summary>
        /// SqlSugar操作对象
        /// </summary>
        public SqlSugar.ISugarQueryable<T> Query
        {
            // Builds a fresh SqlSugar queryable from DC.Conn on each access, without using the
            // cache; DC must be set first.
            get { return DC.Conn.Queryable<T>(); }
        }

        /// <summary>
        /// 缓存数据
        /// </summary>
        public List<T> List_Values = new List<T>();
        /// <summary>
        /// Creates a throwaway T by reflection, sets its public or non-public DC field to this
        /// view's context, and calls its instance GetSchema. A result of another type becomes null
        /// through the as cast. Once cached, the result is not re-resolved if SetDataContext later
        /// changes DC.
        /// </summary>
        public DataTableViewBaseAttribute GetSchema()
        {
            if (DC != null)
            {
                if (schema == null)
                {
                    Type type = typeof(T);
                    Assembly asm = Assembly.GetAssembly(type);
                    object obj = asm.CreateInstance(type.FullName);
                    FieldInfo fieldinfo = type.GetField("DC", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                    fieldinfo.SetValue(obj, DC);
                    MethodInfo method = type.GetMethod("GetSchema", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                    schema = method.Invoke(obj, null) as DataTableViewBaseAttribute;
                }
            }

            return schema;
        }


        /// <summary>
        /// Reads and writes only the cached list, never the database.
        /// </summary>
        public T this[int index]
        {
            get
            {
                if (List_Values == null)
                {
                    return null;
                }
                // Out-of-range reads return null instead of throwing.
                if (index >= 0 && index < List_Values.Count)
                {
                    return List_Values[index];
                }
                return null;
            }
            set
            {
                if (List_Values == null)
                {
                    return;
                }
                // An index equal to Count appends. With 3 cached rows, setting [3] adds a fourth
                // row, while [5] or a negative index is ignored.
                if (index < 0)
                {
                    return;
                }
                else if (index > List_Values.Count)
                {
                    return;
                }
                else if (index == List_Values.Count)
                {
                    List_Values.Add(value);
                }
                else
                {
                    List_Values[index] = value;
                }
            }
        }

        public int Length
        {
            // Counts only cached rows; Count(lambdaWhere) goes through Queryable instead.
            get { return List_Values.Count; }

        }

        /// <summary>
        /// Where查询条数
        /// </summary>
        /// <param name="lambdaWhere"></param>
        /// <returns></returns>
        public virtual int Count(Expression<Func<T, bool>> lambdaWhere = null)
        {
            return new Queryable<T>(DC, this).Count(lambdaWhere);
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public void Add(T item)
        {
            // Locks on the list object itself; the refresh fills the same list, so the lock target
            // stays the same.
            lock (List_Values)
            {
                if (List_Values == null)
                {
                    List_Values = new List<T>();
                }
                List_Values.Add(item);
            }
            // With a positive ContinueTimeOut, stamping the read time here makes ToTable skip its
            // first load and not start the timer.
            _readDateTime = DateTime.Now;
        }


        public void AddRange(T[] items)
        {
            lock (List_Values)
            {
                if (List_Values == null)
                {
                    List_Values = new List<T>();
                }
                List_Values.AddRange(items);
            }
            _readDateTime = DateTime.Now;
        }

        public void AddRange(IEnumerable<T> items)
        {
            lock (List_Values)
            {
                if (List_Values == null)
                {
                    List_Values = new List<T>();
                }
                List_Values.AddRange(items);
            }
            _readDateTime = DateTime.Now;
        }

        public Queryable<T> Where(Expression<Func<T, bool>> lambdaWhere)
        {
            return new Queryable<T>(DC, this).Where(lambdaWhere);
        }


        public Queryable<T> Where(string sqlWhere)
        {
            return new Queryable<T>(DC, this).Where(sqlWhere);
        }



        public decimal AVG(Expression<Func<T, object>> lambdaField)
        {
            return new Queryable<T>(DC, this).AVG(lambdaField);
        }

        public Queryable<T> Between(Expression<Func<T, object>> lambdaField, object startValue, object endValue)
        {
            return new Queryable<T>(DC, this).Between(lambdaField, startValue, endValue, AndOr.And);
        }

        public void Clear()
        {
            if (List_Values != null)
            {
                lock (List_Values)
                {
                    List_Values.Clear();
                }
            }
            // Resetting both markers makes the next ToTable do a full load again and call the
            // timer's Start again when ContinueTimeOut is positive.
            _readDateTime = DateTime.MinValue;
            beginRead = true;
        }

        public bool Contains(T item)
        {
            bool exist = false;
            lock (List_Values)
            {
                exist = List_Values.Contains(item);
            }
            return exist;
        }
        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            lock (List_Values)
            {
                List_Values.CopyTo(array, arrayIndex);
            }
        }

        public static CTable<T> Create()
        {
            return new CTable<T>();
        }

        /// <summary>
        /// Reads this view's public DC field by reflection, then the field on that context whose
        /// name equals T's type name. The first generic argument of that field's runtime type is
        /// the concrete type handed to CPublic.CreateInstance. A null DC or a missing field ends in
        /// a NullReferenceException.
        /// </summary>
        public T CreateEntity()
        {
            Type type = typeof(T);
            FieldInfo view = GetType().GetField("DC");
            object dc = view.GetValue(this);
            FieldInfo viewField = dc.GetType().GetField(type.Name);
            object obj = viewField.GetValue(dc);
            var entityType = obj.GetType().GetGenericArguments().FirstOrDefault();
            T item = CPublic.CreateInstance<T>(entityType);
            item.DC = DC;
            return item;
        }

        public Queryable<T> Distinct()
        {
            return new Queryable<T>(DC, this).Distinct();
        }



        public T FirstOrDefault()
        {
            return new Queryable<T>(DC, this).FirstOrDefault();
        }


        public T FirstOrDefault(Expression<Func<T, bool>> lambdaWhere)
        {
            return new Queryable<T>(DC, this).FirstOrDefault(lambdaWhere);
        }


        /// <summary>
        /// 获取查询结果
        /// </summary>
        /// <returns></returns>
        public IEnumerable<T> GetData()
        {
            return new Queryable<T>(DC, this).GetData();
        }

        public IEnumerator<T> GetEnumerator()
        {
            if (List_Values == null)
            {
                ToTable();
            }
            // A copy is enumerated, so a refresh or an add on another thread does not break it.
            lock (List_Values)
            {
                return List_Values.ToList().GetEnumerator();
            }
        }

        public Queryable<T> GetQuery()
        {
            return new Queryable<T>(DC, this);
        }



        public int IndexOf(T item)
        {
            int index = -1;
            if (List_Values != null)
            {
                lock (List_Values)
                {
                    index = List_Values.IndexOf(item);
                }
            }
            return index;
        }


        /// <summary>
        /// List&lt;T&gt;.Insert throws ArgumentOutOfRangeException for an index below 0 or above
        /// Count, unlike the indexer setter, which ignores such indexes.
        /// </summary>
        public void Insert(int index, T item)
        {
            lock (List_Values)
            {
                List_Values.Insert(index, item);
            }
            _readDateTime = DateTime.Now;
        }



        public Queryable<T> Like(Expression<Func<T, object>> lambdaField, string value)
        {
            return new Queryable<T>(DC, this).Like(lambdaField, value, AndOr.And);
        }

        public Queryable<T> LikeFromLeft(Expression<Func<T, object>> lambdaField, string value)
        {
            return new Queryable<T>(DC, this).LikeFromLeft(lambdaField, value, AndOr.And);
        }
        public Queryable<T> LikeFromRight(Expression<Func<T, object>> lambdaField, string value)
        {
            return new Queryable<T>(DC, this).LikeFromRight(lambdaField, value, AndOr.And);
        }
        public object Max(Expression<Func<T, object>> lambdaField)
        {
            return new Queryable<T>(DC, this).Max(lambdaField);
        }

        public object Min(Expression<Func<T, object>> lambdaField)
        {
            return new Queryable<T>(DC, this).Min(lambdaField);
        }

        /// <summary>
        /// 升序排序
        /// </summary>
        /// <param name="lambdaOrderBy"></param>
        /// <returns></returns>
        public Queryable<T> OrderBy(Expression<Func<T, object>> lambdaOrderBy)
        {
            return new Queryable<T>(DC, this).OrderBy(lambdaOrderBy);
        }

        /// <summary>
        /// 升序排序
        /// </summary>
        /// <param name="orderby"></param>
        /// <returns></returns>
        public Queryable<T> OrderBy(string orderby)
        {
            return new Queryable<T>(DC, this).OrderBy(orderby);
        }


        /// <summary>
        /// 降序排序
        /// </summary>
        /// <param name="lambdaOrderBy"></param>
        /// <returns></returns>
        public Queryable<T> OrderByDescending(Expression<Func<T, object>> lambdaOrderBy)
        {
            return new Queryable<T>(DC, this).OrderByDescending(lambdaOrderBy);
        }



        public PagerBack<T> Pager(int pageIndex = 1, int pageSize = 50)
        {
            return new Queryable<T>(DC, this).Pager(pageIndex, pageSize);
        }


        public void Reader(Action<T> back)
        {
            new Queryable<T>(DC, this).Reader(back);
        }


        public void ReaderFirst(Action<T> back)
        {
            new Queryable<T>(DC, this).ReaderFirst(back);
        }


        public bool Remove(T item)
        {
            bool removed = true;

            lock (List_Values)
            {
                if (List_Values != null)
                {
                    removed = List_Values.Remove(item);
                }
            }
            return removed;
        }


        public void RemoveAt(int index)
        {
            lock (List_Values)
            {
                // Out-of-range indexes are ignored silently.
                if (index >= 0 && index < List_Values.Count)
                {
                    List_Values.RemoveAt(index);
                }
            }
        }


        public Queryable<T> SelectFields(Expression<Func<T, object>> lambdaSelect)
        {
            return new Queryable<T>(DC, this).SelectFields(lambdaSelect);
        }

        /// <summary>
        /// 设置上下文
        /// </summary>
        /// <param name="dc"></param>
        public virtual void SetDataContext(DataContext dc)
        {
            // Only swaps DC; a schema already cached from the previous context stays in use.
            this.DC = dc;
        }


        public long Sum(Expression<Func<T, object>> lambdaField)
        {
            return new Queryable<T>(DC, this).Sum(lambdaField);
        }

        int ICollection<T>.Count
        {
            // The ICollection count is the cached row count, not a database count.
            get { return Length; }
        }

        /// <summary>
        /// 查询并返回数据数组
        /// </summary>
        /// <returns></returns>
        public T[] ToArray()
        {
            return new Queryable<T>(DC, this).ToArray();
        }

        /// <summary>
        /// 查询并返回数据列表
        /// </summary>
        /// <returns></returns>
        public List<T> ToList()
        {
            // Queries through Queryable, not the cache; CacheRefresh uses this for its first load.
            return new Queryable<T>(DC, this).ToList();
        }


        public virtual List<T> ToTable()
        {
            // A load is tried only while beginRead is true. With a positive ContinueTimeOut it is
            // also skipped once _readDateTime has been stamped, after which refreshes come only
            // from the timer.
            if (ContinueTimeOut == 0 || _readDateTime == DateTime.MinValue)
            {
                if (beginRead)
                {
                    CacheRefresh();
                    if (ContinueTimeOut > 0)
                    {
                        timer_Cache.Interval = ContinueTimeOut * 1000;
                        timer_Cache.Start(CacheRefresh);
                    }
                }
            }
            List<T> list;
            lock (List_Values)
            {
                // Copies the list under the lock so callers get a list that later refreshes do not
                // change.
                list = List_Values.ToList();
            }
            // Entities marked Delete or Deleted stay in the cache but are hidden from the returned
            // list; other entity types are returned unfiltered.
            if (typeof(T).IsSubclassOf(typeof(CEntity)))
            {
                list = list.Where(c => (c as CEntity).GetStatu() != EEntityStatus.Delete && (c as CEntity).GetStatu() != EEntityStatus.Deleted).ToList();
            }
            return list;
        }
        private void CacheRefresh()
        {
            if (DC != null)
            {
                // When DC is null or ConnTest is false nothing changes, and before the first load
                // beginRead stays true, so a later ToTable tries again.
                if (DC.ConnTest)
                {
                    try
                    {
                        // First load: replaces the cache with a ToList query and clears beginRead,
                        // so later calls take the reflection path below.
                        if (beginRead)
                        {
                            lock (List_Values)
                            {
                                List_Values.Clear();
                                List_Values.AddRange(ToList());
                            }
                            _readDateTime = DateTime.Now;
                            beginRead = false;

                        }
                        else
                        {


                            Type type = typeof(T);
                            FieldInfo view = GetType().GetField("DC");
                            object dc = view.GetValue(this);
                            if (dc == null)
                            {
                                return;
                            }

                            // Picks the first field on the context, in the order GetFields returns
                            // them, whose generic type arguments include T; a missing match makes
                            // viewField null and the next line throws.
                            FieldInfo viewField = dc.GetType().GetFields().Where(c => c.FieldType.IsGenericType && c.FieldType.GenericTypeArguments.Count(d => d.FullName == type.FullName) > 0).FirstOrDefault();
                            object obj = viewField.GetValue(dc);
                            if (obj == null)
                            {
                                return;
                            }
                            // Calls that field's public ToArray by reflection; a result that is
                            // not an IEnumerable<T> makes array null.
                            var rows = obj.GetType().GetMethod("ToArray").Invoke(obj, null);
                            if (rows != null)
                            {
                                var array = rows as IEnumerable<T>;
                                lock (List_Values)
                                {
                                    // For tables, rows whose status is not None are copied before
                                    // the clear and appended after the fresh rows, so local
                                    // inserts, edits and deletions survive the refresh.
                                    if (this is ITable)
                                    {
                                        var pending = List_Values.Where(c => ((CEntity)(object)c).GetStatu() != EEntityStatus.None).ToList();
                                        List_Values.Clear();
                                        List_Values.AddRange(array);
                                        if (pending != null && pending.Count > 0)
                                        {
                                            List_Values.AddRange(pending);
                                        }
                                    }
                                    else
                                    {
                                        List_Values.Clear();
                                        List_Values.AddRange(array);
                                    }
                                }

                            }
                            _readDateTime = DateTime.Now;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are written to DC.WriteLog with their message only and are not
                        // rethrown, so the caller sees no exception.
                        DC.WriteLog(ex.Message, EAFLog.MsgType.Error, true, false);
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Returns the same snapshot enumerator as the generic version.
            return GetEnumerator();

        }
    }
}
