using System.Collections.Generic;
using BaseLibrary.CDataContext.Base;
using System.Linq.Expressions;
using System.Collections;
using BaseLibrary.ClassLibrary;

namespace BaseLibrary.CDataContext
{
    /// <summary>
    /// 表的方法接口
    /// </summary>
    public interface ITable<T> : ITableViewBase<T>, IList<T>, ICollection<T>, IEnumerable<T>, IEnumerable, ITable where T : Entity, new()
    {
        /// <summary>
        /// add the entity to the collection and save
        /// 添加数据并保存
        /// </summary>
        /// <param name="entity"></param>
        void AddAndSave(T entity);

        /// <summary>
        /// 保存集合数据
        /// </summary>
        void Save();

        /// <summary>
        /// batch delete the data which from view 
        /// 批量删除视图查出的数据
        /// </summary>
        int Delete();

    }

}
