namespace BaseLibrary.CDataContext
{

    /// <summary>
    /// 日期部分
    /// </summary>
    public enum DatePart
    {
        /// <summary>
        /// 年
        /// </summary>
        yy,
        /// <summary>
        /// 季度（年份中的第几季度？1~4范围）
        /// </summary>
        qq,
        /// <summary>
        /// 月
        /// </summary>
        mm,
        /// <summary>
        /// 年份中的第几日（年中的第几日？范围在1~365周天）
        /// </summary>
        dy,
        /// <summary>
        /// 日期
        /// </summary>
        dd,
        /// <summary>
        /// 年份中的第几周（年中的第几周？范围在0~52周）
        /// </summary>
        wk,
        /// <summary>
        /// 一周中的第几日（一周的第几天，范围在1~7）
        /// </summary>
        dw,
        /// <summary>
        /// 小时
        /// </summary>
        hh,
        /// <summary>
        /// 分钟
        /// </summary>
        mi,
        /// <summary>
        /// 秒
        /// </summary>
        ss,
        /// <summary>
        /// 毫秒
        /// </summary>
        ms,
        /// <summary>
        /// 微秒
        /// </summary>
        mcs,
        /// <summary>
        /// 纳秒
        /// </summary>
        ns
    }
}
