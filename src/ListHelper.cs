/*
 * Converts between object lists and DataTables in both directions using reflection. List-to-table
 * methods build one column per public property, with nullable types unwrapped to their underlying
 * type, and add one row per item. Table-to-list methods create an instance per row and fill the
 * properties whose names match columns. The methods differ on empty and failing input: the
 * ToDataTable overloads return a table with no rows, ConvertTo returns null for null input,
 * CreateItem skips columns it cannot assign, and ListToDataTable logs through the static Log and
 * returns an empty table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.ComponentModel;
using BaseLibrary.ClassLibrary.EAFLog;

namespace BaseLibrary.CDataContext
{
    public static class ListHelper
    {
        /// <summary>
        /// 日志
        /// </summary>
        public static Log Log { get; set; }
        /// <summary>
        /// 将泛类型集合List类转换成DataTable
        /// </summary>
        /// <typeparam name="T">集合项类型</typeparam>
        /// <param name="list">集合</param>
        /// <returns>数据集(表)</returns>
        public static DataTable ToDataTable<T>(this  IList<T> data)
        {
            // Properties come from the declared type T, not from each item's runtime type, so
            // properties that exist only on a subclass are not exported.
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(T));
            DataTable table = new DataTable();
            for (int i = 0; i < props.Count; i++)
            {
                PropertyDescriptor prop = props[i];
                table.Columns.Add(prop.Name, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
            }
            // The same values array is reused for every item, because Rows.Add copies the values
            // into the new row.
            object[] values = new object[props.Count];
            // An empty list yields a table with columns but no rows.
            foreach (T item in data)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = props[i].GetValue(item);
                }
                table.Rows.Add(values);
            }
            return table;
        }
        /// <summary>
        /// IList转DataTable
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static DataTable ToDataTable(System.Collections.IList list)
        {
            DataTable result = new DataTable();
            // Columns come from the first element's runtime type, and every later element is read
            // with those same properties. An empty list yields a table with no columns.
            if (list.Count > 0)
            {
                System.Reflection.PropertyInfo[] propertys = list[0].GetType().GetProperties();
                foreach (System.Reflection.PropertyInfo pi in propertys)
                {
                    result.Columns.Add(pi.Name, Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType);
                }

                for (int i = 0; i < list.Count; i++)
                {
                    System.Collections.ArrayList tempList = new System.Collections.ArrayList();
                    foreach (System.Reflection.PropertyInfo pi in propertys)
                    {
                        object obj = pi.GetValue(list[i], null);
                        tempList.Add(obj);
                    }
                    object[] array = tempList.ToArray();
                    // Passing true accepts the changes on the loaded row, so it is added in the
                    // Unchanged state rather than Added.
                    result.LoadDataRow(array, true);
                }
            }
            return result;
        }
        /// <summary>
        /// IList转DataTable
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static DataTable ToDataTable<T>(IList<T> list, params string[] propertyName)
        {
            List<string> propertyNameList = new List<string>();
            // A null or empty name list exports every property, and names the type lacks are
            // ignored. Column order follows the type's property order, not the order of the names:
            // asking for ("Name", "Id") on a type with Id, Name and Age gives columns Id, Name.
            if (propertyName != null)
                propertyNameList.AddRange(propertyName);
            DataTable result = new DataTable();
            if (list.Count > 0)
            {
                var t = list[0];
                System.Reflection.PropertyInfo[] propertys = t.GetType().GetProperties();
                foreach (System.Reflection.PropertyInfo pi in propertys)
                {
                    if (propertyNameList.Count == 0)
                    {
                        result.Columns.Add(pi.Name, Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType);
                    }
                    else
                    {
                        if (propertyNameList.Contains(pi.Name))
                            result.Columns.Add(pi.Name, Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType);
                    }
                }

                for (int i = 0; i < list.Count; i++)
                {
                    System.Collections.ArrayList tempList = new System.Collections.ArrayList();
                    foreach (System.Reflection.PropertyInfo pi in propertys)
                    {
                        if (propertyNameList.Count == 0)
                        {
                            object obj = pi.GetValue(list[i], null);
                            tempList.Add(obj);
                        }
                        else
                        {
                            // The row values are filtered with the same name test as the columns,
                            // so each value stays aligned with its column.
                            if (propertyNameList.Contains(pi.Name))
                            {
                                object obj = pi.GetValue(list[i], null);
                                tempList.Add(obj);
                            }
                        }
                    }
                    object[] arr = tempList.ToArray();
                    result.LoadDataRow(arr, true);
                }
            }
            return result;
        }
        /// <summary>
        /// DataTable转List
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static List<T> ToList<T>(this DataTable dt) where T : class, new()
        {
            // 定义集合
            List<T> ts = new List<T>();
            List<System.Reflection.PropertyInfo> prlist = new List<System.Reflection.PropertyInfo>();
            // Only properties with a matching column name are filled, and the list is built once,
            // outside the row loop.
            Array.ForEach(typeof(T).GetProperties(), p => { if (dt.Columns.IndexOf(p.Name) != -1) prlist.Add(p); });

            foreach (DataRow row in dt.Rows)
            {
                // Conversion uses the underlying type of a nullable property, so a column value of
                // 5L assigned to an int? property is converted to Int32 5.
                T t = new T();
                // DBNull cells are skipped, so the property keeps the value set by new T(); other
                // values are converted to the property's type.
                prlist.ForEach(p => { if (row[p.Name] != DBNull.Value) p.SetValue(t, Convert.ChangeType(row[p.Name], Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType), null); });

                ts.Add(t);
            }
            return ts;
        }
        /// <summary>
        /// 数据库的表转成集合，返回泛型对象集
        /// </summary>
        /// <typeparam name="T">异常返回泛型集合</typeparam>
        /// <param name="table"></param>
        public static IList<T> ConvertTo<T>(DataTable table)
        {
            // A null table gives null, while a table with no rows gives an empty list.
            if (table == null)
                return null;

            List<DataRow> rows = new List<DataRow>();
            foreach (DataRow row in table.Rows)
                rows.Add(row);
            return ConvertTo<T>(rows);
        }
        /// <summary>
        /// 数据库的表转成集合，返回泛型对象集
        /// </summary>
        /// <typeparam name="T">异常返回泛型集合</typeparam>
        /// <param name="rows">数据行</param>
        public static IList<T> ConvertTo<T>(IList<DataRow> rows)
        {
            // Null rows give null rather than an empty list.
            IList<T> list = null;
            if (rows != null)
            {
                list = new List<T>();
                foreach (DataRow row in rows)
                {
                    T item = CreateItem<T>(row);
                    list.Add(item);
                }
            }
            return list;
        }
        /// <summary>
        /// 数据行转成对象，成功返回对象，异常返回null
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="row"></param>
        public static T CreateItem<T>(DataRow row)
        {
            // A null row returns default(T), which is null for reference types.
            T obj = default(T);
            if (row != null)
            {
                // T needs a public parameterless constructor for Activator.CreateInstance to
                // succeed.
                obj = Activator.CreateInstance<T>();
                foreach (DataColumn column in row.Table.Columns)
                {
                    // A value of another type is converted to the property's type. prop is null
                    // when no property has the column's name. That error, and any failed
                    // assignment such as DBNull into a value-type property, is swallowed and the
                    // column is skipped.
                    System.Reflection.PropertyInfo prop = obj.GetType().GetProperty(column.ColumnName);
                    try
                    {
                        object value = row[column.ColumnName];
                        if (value != DBNull.Value)
                        {
                            value = Convert.ChangeType(value, Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType);
                        }
                        prop.SetValue(obj, value, null);
                    }
                    catch
                    {
                    }
                }
            }
            return obj;
        }
        /// <summary>  
        /// 将泛型集合类转换成DataTable  
        /// </summary>  
        /// <typeparam name="T">集合项类型</typeparam>  
        /// <param name="entitys">集合</param>  
        /// <returns>数据集(表)</returns>  
        public static DataTable ListToDataTable<T>(List<T> entitys)
        {
            try
            {
                //检查实体集合不能为空
                if (entitys == null || entitys.Count < 1)
                {
                    // A null or empty list lands in the catch below, so the caller gets an empty
                    // DataTable instead of an exception.
                    throw new Exception("需转换的集合为空");
                }
                //取出第一个实体的所有Propertie
                Type entityType = entitys[0].GetType();
                System.Reflection.PropertyInfo[] entityProperties = entityType.GetProperties();

                //生成DataTable的structure
                DataTable dt = new DataTable();
                int columnIndex = 0;
                for (columnIndex = 0; columnIndex < entityProperties.Length; columnIndex++)
                {
                    System.Reflection.PropertyInfo PrEnt = entityProperties[columnIndex];
                    // Columns are added without a data type, so they take DataTable's default of
                    // string, unlike the typed columns of the ToDataTable methods.
                    dt.Columns.Add(PrEnt.Name);
                }

                //将所有entity添加到DataTable中
                foreach (object entity in entitys)
                {
                    //检查所有的的实体都为同一类型
                    if (entity.GetType() != entityType)
                    {
                        // Element types are compared exactly, so a single subclass instance makes
                        // the whole conversion return an empty table.
                        throw new Exception("要转换的集合元素类型不一致");
                    }
                    object[] entityValues = new object[entityProperties.Length];
                    for (columnIndex = 0; columnIndex < entityProperties.Length; columnIndex++)
                    {
                        System.Reflection.PropertyInfo PrEnt = entityProperties[columnIndex];
                        entityValues[columnIndex] = PrEnt.GetValue(entity, null);
                    }
                    dt.Rows.Add(entityValues);
                }
                return dt;
            }
            catch (Exception ex)
            {
                // With no Log assigned, the error is dropped silently.
                Log?.Write(ex);
                return new DataTable();
            }
        }
    }
}
