/*
 * Two attributes carry catalogue text for a table and for a column; they only keep what they are
 * given, with name, type and length fixed by the constructor and AllowNull and Description
 * settable as named arguments.
 */
using System;

namespace BaseLibrary.CDataContext.CAttribute
{
    /// <summary>
    /// 说明表在目录中的名称(仅作说明)
    /// </summary>
    public class DataTableAttribute : Attribute
    {
        public DataTableAttribute(string name, string description, string category)
        {
            Name = name;
            Description = description;
            Category = category;
        }

        public string Name { get; }
        public string Description { get; }
        public string Category { get; }
    }

    /// <summary>
    /// 说明列在目录中的名称和类型(仅作说明)
    /// </summary>
    public class DataColumnAttribute : Attribute
    {
        public DataColumnAttribute(string name, Type type, int length = 0)
        {
            Name = name;
            Type = type;
            // Length stays 0 unless the caller passes one.
            Length = length;
        }

        public string Name { get; }
        public Type Type { get; }
        public int Length { get; }
        public bool AllowNull { get; set; }
        public string Description { get; set; }
    }
}
