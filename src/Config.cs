/*
 * Holds a process-wide ReWrite switch that is true by default; the attribute only documents the
 * default, and the initializer sets it.
 */
namespace  BaseLibrary.CDataContext
{
    using System.ComponentModel;

    public class Config
    {
        /// <summary>
        /// 是否重写(默认true)
        /// </summary>
        [DefaultValue(true)]
        public static bool ReWrite { set; get; } = true;
    }
}
