/*
 * Contract for a chainable query over one entity type T, which must derive from Entity and have a
 * parameterless constructor. Filtering, ordering, field selection and Distinct return Queryable<T>
 * so calls can be chained. ToList, ToArray, GetData, Pager, Reader, FirstOrDefault and the
 * aggregates produce results. DC holds the data context the query runs against.
 */
using BaseLibrary.CDataContext.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace BaseLibrary.CDataContext
{

    /// <summary>
    /// Declared in BaseLibrary.CDataContext, so inside this namespace the name means this
    /// interface, not System.Linq.IQueryable&lt;T&gt;; every implementation must also be an
    /// IList&lt;T&gt;.
    /// </summary>
    public interface IQueryable<T> : IList<T>
        where T : Entity, new()
    {
        /// <summary>
        /// 数据控制器
        /// </summary>
        DataContext DC
        {
            get;
            set;
        }
        Queryable<T> Distinct();


        /// <summary>
        /// The condition methods Where, Like, LikeFromLeft, LikeFromRight and Between take an AndOr
        /// argument that defaults to And.
        /// </summary>
        Queryable<T> Where(Expression<Func<T, bool>> lambdaWhere, AndOr andOr = AndOr.And);


        /// <summary>
        /// Sqlsugar where语句
        /// </summary>
        /// <param name="sqlWhere"></param>
        /// <param name="andOr"></param>
        /// <returns></returns>
        Queryable<T> Where(string sqlWhere, AndOr andOr = AndOr.And);

        Queryable<T> Where();



        Queryable<T> Like(Expression<Func<T, object>> lambdaField, string value, AndOr andOr = AndOr.And);

        Queryable<T> LikeFromLeft(Expression<Func<T, object>> lambdaField, string value, AndOr andOr = AndOr.And);
        Queryable<T> LikeFromRight(Expression<Func<T, object>> lambdaField, string value, AndOr andOr = AndOr.And);



        Queryable<T> Between(Expression<Func<T, object>> lambdaField, object startValue, object endValue, AndOr andOr = AndOr.And);


        /// <summary>
        /// 升序排序
        /// </summary>
        /// <param name="lambdaOrderBy"></param>
        /// <returns></returns>
        Queryable<T> OrderBy(Expression<Func<T, object>> lambdaOrderBy);



        /// <summary>
        /// 升序排序
        /// </summary>
        /// <param name="orderby"></param>
        /// <returns></returns>
        Queryable<T> OrderBy(string orderby);

        /// <summary>
        /// 降序排序
        /// </summary>
        /// <param name="lambdaOrderBy"></param>
        /// <returns></returns>
        Queryable<T> OrderByDescending(Expression<Func<T, object>> lambdaOrderBy);

        Queryable<T> SelectFields(Expression<Func<T, object>> lambdaSelect);


        Queryable<T> Or(Expression<Func<T, bool>> lambdaWhere);
        Queryable<T> Or(string sqlWhere);


        /// <summary>
        /// 获取查询结果
        /// </summary>
        /// <returns></returns>
        IEnumerable<T> GetData();


        /// <summary>
        /// 删除所有数据(不可逆)
        /// </summary>
        /// <returns></returns>
        int Delete();
        /// <summary>
        /// 查询并返回数据列表
        /// </summary>
        /// <returns></returns>
        List<T> ToList();

        /// <summary>
        /// 查询并返回数据数组
        /// </summary>
        /// <returns></returns>
        T[] ToArray();
        /// <summary>
        /// Paging defaults to page index 1 with 50 rows per page and returns a PagerBack&lt;T&gt;.
        /// </summary>
        BaseLibrary.ClassLibrary.PagerBack<T> Pager(int pageIndex = 1, int pageSize = 50);

        void Reader(Action<T> back);
        T FirstOrDefault();
        T FirstOrDefault(Expression<Func<T, bool>> lambdaWhere);


        /// <summary>
        /// The aggregates differ in return type: Sum gives long, AVG decimal, and Max and Min an
        /// untyped object the caller must cast.
        /// </summary>
        long Sum(Expression<Func<T, object>> lambdaField);


        decimal AVG(Expression<Func<T, object>> lambdaField);
        object Max(Expression<Func<T, object>> lambdaField);
        object Min(Expression<Func<T, object>> lambdaField);
        void RefreshData();
    }
}
