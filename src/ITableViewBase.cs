using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using BaseLibrary.CDataContext.Base;
using System.Collections;
using BaseLibrary.ClassLibrary;

namespace BaseLibrary.CDataContext
{
    /// <summary>
    /// 视图的方法接口
    /// </summary>
    public interface ITableViewBase<T> : IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable where T : Entity, new()
    {
        /// <summary>
        /// Get the query model
        /// 获取查询模型
        /// </summary>
        /// <returns></returns>
        Queryable<T> GetQuery();

        /// <summary>
        /// 设置查询的数据上下文
        /// </summary>
        /// <param name="dc"></param>
        /// <returns></returns>
        void SetDataContext(DataContext dc);

        /// <summary>
        /// Return the inner list
        /// 返回内部集合，与数据库脱离联系
        /// </summary>
        /// <returns></returns>
        List<T> ToTable();

        #region 属性

        /// <summary>
        /// value object size
        /// 数据大小
        /// </summary>
        int Length { get; }

        #endregion

        #region 方法

        /// <summary>
        /// Create the entity and add to the collection
        /// 创建一个新的实体，并添加到集合中
        /// </summary>
        /// <returns></returns>
        T CreateEntity();

        /// <summary>
        /// Return the Distinct model
        /// 返回 Distinct 模型
        /// </summary>
        /// <returns></returns>
        Queryable<T> Distinct();

        /// <summary>
        /// Return the where condition model
        /// 返回带Where条件的模型
        /// </summary>
        /// <param name="lambdaWhere">Lambda where条件</param>
        /// <returns></returns>
        Queryable<T> Where(Expression<Func<T, bool>> lambdaWhere);

        /// <summary>
        /// Return the where condition model
        /// 返回带Where条件的模型
        /// </summary>
        /// <param name="sqlWhere">Sql where 语句 如:[id]='1' </param>
        /// <returns></returns>
        Queryable<T> Where(string sqlWhere);

        /// <summary>
        /// Where field like value
        /// 条件查询,在字段里匹配value
        /// </summary>
        /// <param name="lambdaField">Lambda where条件</param>
        /// <param name="value">value</param>
        Queryable<T> Like(Expression<Func<T, object>> lambdaField, string value);

        /// <summary>
        /// Where the field value matches the head of the string
        /// 匹配前缀
        /// </summary>
        /// <param name="lambdaField"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        Queryable<T> LikeFromLeft(Expression<Func<T, object>> lambdaField, string value);

        /// <summary>
        /// Where the field value matches the end of the string
        /// 匹配后缀
        /// </summary>
        /// <param name="lambdaField"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        Queryable<T> LikeFromRight(Expression<Func<T, object>> lambdaField, string value);

        /// <summary>
        /// Where field between the start and end value
        /// 条件查询,在字段里匹配Between
        /// </summary>
        /// <param name="lambdaField">Lambda where条件</param>
        /// <param name="startValue">start value</param>
        /// <param name="endValue">end value</param>
        /// <returns></returns>
        Queryable<T> Between(Expression<Func<T, object>> lambdaField, object startValue, object endValue);

        /// <summary>
        /// Return the "Order By" condition model,
        /// you can use the Lambda expression:e=>e.Date,or string value: "Date",
        /// 排序条件查询
        /// lambdaOrderBy可用Lambda表达式：e=>e.Date,也可用字符串："Date"
        /// </summary>
        /// <param name="lambdaOrderBy">Lambda expressions orderby condition</param>
        /// <returns></returns>
        Queryable<T> OrderBy(Expression<Func<T, object>> lambdaOrderBy);

        /// <summary>
        /// Return the "Order By" condition model
        /// 返回"Order By"条件模型
        /// </summary>
        /// <param name="orderby">orderby sql</param>
        /// <returns></returns>
        Queryable<T> OrderBy(string orderby);

        /// <summary>
        /// sort descending by field
        /// 按字段降序排序
        /// </summary>
        /// <param name="lambdaOrderBy"></param>
        /// <returns></returns>
        Queryable<T> OrderByDescending(Expression<Func<T, object>> lambdaOrderBy);

        /// <summary>
        /// select fields for view
        /// 描述 ：查看视图的某些字段
        /// </summary>
        /// <param name="lambdaSelect"></param>
        /// <returns></returns>
        Queryable<T> SelectFields(Expression<Func<T, object>> lambdaSelect);


        /// <summary>
        /// 重新加载数据
        /// </summary>
        /// <returns></returns>
        IEnumerable<T> GetData();

        /// <summary>
        /// Return the data as a list
        /// 返回数据集合
        /// </summary>
        /// <returns></returns>
        List<T> ToList();

        /// <summary>
        /// Return the data as an array
        /// 返回数据数组
        /// </summary>
        /// <returns></returns>
        T[] ToArray();

        /// <summary>
        /// Return one page of the data
        /// 分页查询
        /// </summary>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页条数</param>
        /// <returns></returns>
        PagerBack<T> Pager(int pageIndex = 1, int pageSize = 50);

        /// <summary>
        /// Read the data one by one
        /// 逐条读取数据
        /// </summary>
        /// <param name="back"></param>
        void Reader(Action<T> back);

        /// <summary>
        /// Read the first entity
        /// 读取第一条数据
        /// </summary>
        /// <param name="back"></param>
        void ReaderFirst(Action<T> back);

        /// <summary>
        /// Return the first entity or default
        /// 返回第一条数据
        /// </summary>
        /// <returns></returns>
        T FirstOrDefault();

        /// <summary>
        /// Return the first entity matching the condition or default
        /// 返回符合条件的第一条数据
        /// </summary>
        /// <param name="lambdaWhere">Lambda where条件</param>
        /// <returns></returns>
        T FirstOrDefault(Expression<Func<T, bool>> lambdaWhere);

        /// <summary>
        /// Sum of the field
        /// 字段求和
        /// </summary>
        /// <param name="lambdaField"></param>
        /// <returns></returns>
        long Sum(Expression<Func<T, object>> lambdaField);

        /// <summary>
        /// Average of the field
        /// 字段平均值
        /// </summary>
        /// <param name="lambdaField"></param>
        /// <returns></returns>
        decimal AVG(Expression<Func<T, object>> lambdaField);

        /// <summary>
        /// Maximum of the field
        /// 字段最大值
        /// </summary>
        /// <param name="lambdaField"></param>
        /// <returns></returns>
        object Max(Expression<Func<T, object>> lambdaField);

        /// <summary>
        /// Minimum of the field
        /// 字段最小值
        /// </summary>
        /// <param name="lambdaField"></param>
        /// <returns></returns>
        object Min(Expression<Func<T, object>> lambdaField);


        #endregion
    }



}
