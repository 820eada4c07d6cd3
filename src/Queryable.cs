/*
 * Builds one SQL statement per call from state that each chained call adds to: where collects
 * conditions, orders the sort terms, fields the select list and values the parameters, whose list
 * index is the n of {n} in the text. Sql translates lambda conditions, turning properties into
 * schema column names and evaluating everything else in memory into a parameter. The execution
 * methods read that same state and hand text and values to DC, so DC must be set first. The IList
 * members work on rows loaded once through ToList.
 */
using BaseLibrary.CDataContext.Base;
using BaseLibrary.CDataContext.CAttribute;
using BaseLibrary.ClassLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace BaseLibrary.CDataContext
{
    /// <summary>
    /// 查询模型: 按实体架构生成SELECT, 条件中的值都以{n}参数交给DC执行
    /// </summary>
    public class Queryable<T> : IQueryable<T> where T : Entity, new()
    {
        private readonly TableView<T> owner;
        /// <summary>
        /// Parameter values in the order they were added; a value's index here is the n in its {n}
        /// placeholder, so entries must not be removed or reordered.
        /// </summary>
        private readonly List<object> values = new List<object>();
        private readonly List<string> orders = new List<string>();
        private string where = "";
        private string fields = "*";
        private bool distinct;
        /// <summary>
        /// Cache for the IList members, filled on first use and kept even when conditions are added
        /// later.
        /// </summary>
        private List<T> result;

        public Queryable()
        {
        }

        public Queryable(DataContext dc, TableView<T> owner)
        {
            DC = dc;
            this.owner = owner;
        }

        /// <summary>
        /// 数据控制器
        /// </summary>
        public DataContext DC { get; set; }

        #region 条件
        public Queryable<T> Distinct()
        {
            distinct = true;
            return this;
        }

        public Queryable<T> Where(Expression<Func<T, bool>> lambdaWhere, AndOr andOr = AndOr.And)
        {
            return lambdaWhere == null ? this : Add(Sql(lambdaWhere.Body), andOr);
        }

        public Queryable<T> Where(string sqlWhere, AndOr andOr = AndOr.And)
        {
            return string.IsNullOrWhiteSpace(sqlWhere) ? this : Add(sqlWhere, andOr);
        }

        public Queryable<T> Where()
        {
            return this;
        }

        public Queryable<T> Or(Expression<Func<T, bool>> lambdaWhere)
        {
            return Where(lambdaWhere, AndOr.Or);
        }

        public Queryable<T> Or(string sqlWhere)
        {
            return Where(sqlWhere, AndOr.Or);
        }

        public Queryable<T> Like(Expression<Func<T, object>> lambdaField, string value, AndOr andOr = AndOr.And)
        {
            // The wildcards go into the parameter value, not the SQL text: Like(c => c.Name, "an")
            // adds Name like {k} with the value %an%.
            return Add(Column(lambdaField.Body) + " like " + Param("%" + value + "%"), andOr);
        }

        public Queryable<T> LikeFromLeft(Expression<Func<T, object>> lambdaField, string value, AndOr andOr = AndOr.And)
        {
            return Add(Column(lambdaField.Body) + " like " + Param(value + "%"), andOr);
        }

        public Queryable<T> LikeFromRight(Expression<Func<T, object>> lambdaField, string value, AndOr andOr = AndOr.And)
        {
            return Add(Column(lambdaField.Body) + " like " + Param("%" + value), andOr);
        }

        public Queryable<T> Between(Expression<Func<T, object>> lambdaField, object startValue, object endValue, AndOr andOr = AndOr.And)
        {
            return Add(Column(lambdaField.Body) + " between " + Param(startValue) + " and " + Param(endValue), andOr);
        }

        public Queryable<T> OrderBy(Expression<Func<T, object>> lambdaOrderBy)
        {
            orders.Add(Column(lambdaOrderBy.Body) + " asc");
            return this;
        }

        public Queryable<T> OrderBy(string orderby)
        {
            orders.Add(orderby);
            return this;
        }

        public Queryable<T> OrderByDescending(Expression<Func<T, object>> lambdaOrderBy)
        {
            orders.Add(Column(lambdaOrderBy.Body) + " desc");
            return this;
        }

        public Queryable<T> SelectFields(Expression<Func<T, object>> lambdaSelect)
        {
            IEnumerable<Expression> members = new[] { lambdaSelect.Body };
            if (lambdaSelect.Body is NewExpression)
            {
                // For an anonymous object such as new { c.Id, c.Name } each constructor argument
                // becomes a column, giving Id,Name; a single property gives just its column.
                members = (lambdaSelect.Body as NewExpression).Arguments;
            }
            fields = string.Join(",", members.Select(Column));
            return this;
        }
        #endregion

        #region 执行
        public IEnumerable<T> GetData()
        {
            return ToList();
        }

        public List<T> ToList()
        {
            return DC.GetList<T>(Text, values.ToArray());
        }

        public T[] ToArray()
        {
            return ToList().ToArray();
        }

        public int Delete()
        {
            return DC.RunSql("delete from " + Schema.Att_Name + WhereText, values.ToArray());
        }

        public PagerBack<T> Pager(int pageIndex = 1, int pageSize = 50)
        {
            // The conditions are already part of the select text, and the sort terms go as their
            // own argument instead of being appended as in Text.
            return DC.PagerSql<T>(pageIndex, pageSize, Select((distinct ? "distinct " : "") + fields), "", string.Join(",", orders), values.ToArray());
        }

        public void Reader(Action<T> back)
        {
            DC.Reader(back, Text, values.ToArray());
        }

        public void ReaderFirst(Action<T> back)
        {
            DC.ReaderFirst(row => back(DC.RowTo<T>(row)), Text, values.ToArray());
        }

        public T FirstOrDefault()
        {
            T first = null;
            // first stays null unless ReaderFirst calls back with a row.
            ReaderFirst(c => first = c);
            return first;
        }

        public T FirstOrDefault(Expression<Func<T, bool>> lambdaWhere)
        {
            // Where adds the condition to this object for good, so calling FirstOrDefault(lambda)
            // or Count(lambda) twice on one query ands both conditions together.
            return Where(lambdaWhere).FirstOrDefault();
        }

        public int Count(Expression<Func<T, bool>> lambdaWhere = null)
        {
            return DC.GetList<int>(Where(lambdaWhere).Select("count(*)"), values.ToArray()).FirstOrDefault();
        }

        public long Sum(Expression<Func<T, object>> lambdaField)
        {
            // With no rows the sum is null and ToLong turns it into 0; Convert.ToDecimal in AVG
            // likewise gives 0 for null.
            return Aggregate("sum", lambdaField).ToLong();
        }

        public decimal AVG(Expression<Func<T, object>> lambdaField)
        {
            return Convert.ToDecimal(Aggregate("avg", lambdaField));
        }

        public object Max(Expression<Func<T, object>> lambdaField)
        {
            return Aggregate("max", lambdaField);
        }

        public object Min(Expression<Func<T, object>> lambdaField)
        {
            return Aggregate("min", lambdaField);
        }

        /// <summary>
        /// 重新加载所属表(视图)的缓存
        /// </summary>
        public void RefreshData()
        {
            owner?.Clear();
            owner?.ToTable();
        }
        #endregion

        #region SQL
        private DataTableViewBaseAttribute Schema
        {
            get
            {
                return DC.GetSchema(typeof(T));
            }
        }

        private string WhereText
        {
            get
            {
                return where.Length == 0 ? "" : " where " + where;
            }
        }

        private string Text
        {
            get
            {
                // Example: Where(c => c.Age > 10).OrderBy(c => c.Name) on a schema named Person
                // gives select * from Person where (Age>{0}) order by Name asc, with values
                // holding 10.
                return Select((distinct ? "distinct " : "") + fields) + (orders.Count == 0 ? "" : " order by " + string.Join(",", orders));
            }
        }

        private string Select(string selectFields)
        {
            return "select " + selectFields + " from " + Schema.Att_Name + WhereText;
        }

        private object Aggregate(string function, Expression<Func<T, object>> lambdaField)
        {
            return DC.GetList(Select(function + "(" + Column(lambdaField.Body) + ")"), values.ToArray()).FirstOrDefault()?.Values.FirstOrDefault();
        }

        private Queryable<T> Add(string condition, AndOr andOr)
        {
            where = where.Length == 0 ? "(" + condition + ")" : "(" + where + (andOr == AndOr.And ? " and " : " or ") + "(" + condition + "))";
            return this;
        }

        private string Param(object value)
        {
            values.Add(value);
            return "{" + (values.Count - 1) + "}";
        }

        private static Expression Unwrap(Expression e)
        {
            // Convert nodes appear when a lambda returns object, since c => c.Age boxes the int,
            // and when a comparison lifts a value to a nullable type; stripping them exposes the
            // member underneath.
            while (e is UnaryExpression && e.NodeType == ExpressionType.Convert)
            {
                e = (e as UnaryExpression).Operand;
            }
            return e;
        }

        private static bool IsColumn(Expression e)
        {
            MemberExpression member = Unwrap(e) as MemberExpression;
            // Only a member read straight off the lambda parameter is a column; c.Name.Length or a
            // captured local such as bob.Age is not, and gets evaluated as a value.
            return member != null && member.Expression is ParameterExpression;
        }

        /// <summary>
        /// 属性名转为数据源列名
        /// </summary>
        private string Column(Expression e)
        {
            // The cast throws for anything that is not a member access after unwrapping, such as a
            // method call.
            string name = ((MemberExpression)Unwrap(e)).Member.Name;
            var column = Schema.ListColumns.FirstOrDefault(c => c.Att_Column == name);
            return column == null ? name : column.Att_DataSourceColumnName;
        }

        /// <summary>
        /// The second operator is used when the column is on the right: 10 &lt; c.Age is read as
        /// Age&gt;{0}.
        /// </summary>
        private static readonly Dictionary<ExpressionType, string[]> operators = new Dictionary<ExpressionType, string[]>
        {
            { ExpressionType.Equal, new[] { "=", "=" } },
            { ExpressionType.NotEqual, new[] { "<>", "<>" } },
            { ExpressionType.LessThan, new[] { "<", ">" } },
            { ExpressionType.LessThanOrEqual, new[] { "<=", ">=" } },
            { ExpressionType.GreaterThan, new[] { ">", "<" } },
            { ExpressionType.GreaterThanOrEqual, new[] { ">=", "<=" } }
        };

        /// <summary>
        /// Lambda条件转为SQL: 列与值比较, &amp;&amp;, ||, !, null比较和布尔列
        /// </summary>
        private string Sql(Expression e)
        {
            e = Unwrap(e);
            BinaryExpression c = e as BinaryExpression;
            if (c != null && (c.NodeType == ExpressionType.AndAlso || c.NodeType == ExpressionType.OrElse))
            {
                return "(" + Sql(c.Left) + (c.NodeType == ExpressionType.AndAlso ? " and " : " or ") + Sql(c.Right) + ")";
            }
            if (c != null && operators.ContainsKey(c.NodeType))
            {
                bool columnLeft = IsColumn(c.Left);
                // The side that is not a column is evaluated at once, so a captured variable is
                // read when Where is called, not when the query runs.
                object value = Evaluate(columnLeft ? c.Right : c.Left);
                string column = Column(columnLeft ? c.Left : c.Right);
                if (value == null)
                {
                    // A null value gives is null for ==, and is not null for every other operator.
                    return column + (c.NodeType == ExpressionType.Equal ? " is null" : " is not null");
                }
                return column + operators[c.NodeType][columnLeft ? 0 : 1] + Param(value);
            }
            if (e.NodeType == ExpressionType.Not)
            {
                return "not (" + Sql((e as UnaryExpression).Operand) + ")";
            }
            if (IsColumn(e))
            {
                // A bare boolean property such as c => c.Active is compared with a true parameter.
                return Column(e) + "=" + Param(true);
            }
            // What remains is evaluated in memory, so a constant or captured condition becomes 1=1
            // when true and 1=0 otherwise.
            return Equals(Evaluate(e), true) ? "1=1" : "1=0";
        }

        private static object Evaluate(Expression e)
        {
            // Compiles a new delegate on each call; compiling fails if the expression still refers
            // to the lambda's parameter.
            return Expression.Lambda(e).Compile().DynamicInvoke();
        }
        #endregion

        #region IList<T>: 查询结果
        private List<T> Result
        {
            get
            {
                if (result == null)
                {
                    result = ToList();
                }
                return result;
            }
        }

        public T this[int index]
        {
            get
            {
                return Result[index];
            }
            set
            {
                // The setter changes only the cached list, not the data source.
                Result[index] = value;
            }
        }

        /// <summary>
        /// Explicit, so the public Count(lambda), which runs a count query, is the one seen on
        /// Queryable&lt;T&gt;; this one counts the cached rows.
        /// </summary>
        int ICollection<T>.Count
        {
            get
            {
                return Result.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public void Add(T item)
        {
            Result.Add(item);
        }

        public void Clear()
        {
            Result.Clear();
        }

        public bool Contains(T item)
        {
            return Result.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Result.CopyTo(array, arrayIndex);
        }

        public int IndexOf(T item)
        {
            return Result.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            Result.Insert(index, item);
        }

        public bool Remove(T item)
        {
            return Result.Remove(item);
        }

        public void RemoveAt(int index)
        {
            Result.RemoveAt(index);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Result.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion
    }
}
