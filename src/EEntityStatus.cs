namespace BaseLibrary.CDataContext
{


    /// <summary>
    /// 实体行状态
    /// </summary>
    public enum EEntityStatus
    {

        /// <summary>
        /// 无
        /// </summary>
        None,

        /// <summary>
        /// 标记为转为插入
        /// </summary>
        Insert,

        /// <summary>
        /// 已插入
        /// </summary>
        Inserted,

        /// <summary>
        /// 已更新
        /// </summary>
        Changed,

        /// <summary>
        /// 已更新
        /// </summary>
        ChangedAllColumn,

        /// <summary>
        /// 标记为删除
        /// </summary>
        Delete,

        /// <summary>
        /// 已删除
        /// </summary>
        Deleted
    }
}
