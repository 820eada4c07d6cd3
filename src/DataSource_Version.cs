/*
 * Entity row recording a data source's version number and, optionally, the version it was upgraded
 * from.
 */
using System;
using BaseLibrary.CDataContext.CAttribute;

namespace BaseLibrary.CDataContext
{
    public class DataSource_Version : CEntity
    {
        /// <summary>
        /// 版本
        /// </summary>
        public int Version { get; set; }
        /// <summary>
        /// 升级之前的版本
        /// </summary>
        public Nullable<int> VersionBefor { get; set; }
    }
}
