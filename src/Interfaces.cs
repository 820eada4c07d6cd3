using BaseLibrary.CDataContext.Base;

namespace BaseLibrary.CDataContext
{
    /// <summary>
    /// 标记: 数据表
    /// </summary>
    public interface ITable { }

    /// <summary>
    /// 标记: 视图
    /// </summary>
    public interface IView { }

    /// <summary>
    /// 标记: SQL模块
    /// </summary>
    public interface ISqlModule { }

    /// <summary>
    /// 标记: 实体
    /// </summary>
    public interface IEntity { }

    /// <summary>
    /// 视图的方法接口
    /// </summary>
    public interface IView<T> : ITableViewBase<T> where T : Entity, new() { }
}
