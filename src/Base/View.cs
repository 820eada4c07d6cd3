namespace BaseLibrary.CDataContext.Base
{
    /// <summary>
    /// 提供数据库查询的功能
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class View<T> : TableView<T>, IView<T>
        where T : Entity, new()
    {
        public View()
        {
        }
    }
}
