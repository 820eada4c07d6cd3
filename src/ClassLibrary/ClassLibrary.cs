/*
 * Small shared helpers: a page-of-rows holder, a repeating timer, reflection helpers that create
 * objects and copy matching properties, array comparison, enum parsing and lenient conversions
 * from object. The conversions go through one private helper that maps null, DBNull and any thrown
 * conversion error to the caller's default, so none of them throws. The timer keeps its callback
 * in a field that each tick reads, and Start and Stop share one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace BaseLibrary.ClassLibrary
{
    /// <summary>
    /// 分页结果
    /// </summary>
    public class PagerBack<T>
    {
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
        public int TotalCount { get; set; }

        private List<T> rows = new List<T>();

        /// <summary>
        /// 当前页数据(不为null)
        /// </summary>
        public List<T> Rows
        {
            get { return rows; }
            // Assigning null stores a new empty list, so readers of Rows can enumerate it without
            // a null check.
            set { rows = value ?? new List<T>(); }
        }
    }

    /// <summary>
    /// 定时器: Start后每Interval毫秒执行一次, 直到Stop
    /// </summary>
    public class CTimer : IDisposable
    {
        private Timer timer;
        private Action action;

        public uint Interval { get; set; } = 1000;

        public void Start(Action action)
        {
            lock (this)
            {
                this.action = action;
                if (timer == null)
                {
                    // The timer is created once, with Interval as both the first delay and the
                    // period, so the first call comes one Interval after Start. A second Start
                    // while running only swaps the action, because each tick reads this.action. A
                    // changed Interval takes effect only after Stop and Start.
                    timer = new Timer(_ => this.action?.Invoke(), null, Interval, Interval);
                }
            }
        }

        public void Stop()
        {
            lock (this)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }

    public static class CPublic
    {
        public static T CreateInstance<T>()
        {
            return Activator.CreateInstance<T>();
        }

        public static T CreateInstance<T>(Type type)
        {
            return (T)Activator.CreateInstance(type);
        }

        /// <summary>
        /// 复制同名属性的值
        /// </summary>
        public static void Copy(object source, object target)
        {
            // Only readable, non-indexed source properties are copied, and each only when the
            // target has a writable property of that name whose type accepts the value; an int
            // source and a long target are skipped, since IsAssignableFrom ignores numeric
            // widening.
            foreach (var from in source.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var to = target.GetType().GetProperty(from.Name);
                if (to != null && to.CanWrite && to.PropertyType.IsAssignableFrom(from.PropertyType))
                {
                    to.SetValue(target, from.GetValue(source));
                }
            }
        }
    }

    public static class Array_Extend
    {
        public static bool IsEquals(Array array1, Array array2)
        {
            if (array1 == null || array2 == null)
            {
                // Two nulls count as equal; one null against an array never does.
                return array1 == array2;
            }
            return array1.Length == array2.Length && array1.Cast<object>().SequenceEqual(array2.Cast<object>());
        }
    }

    public static class EnumEx
    {
        /// <summary>
        /// 名称(不区分大小写)转枚举值, 无此名称时返回默认值
        /// </summary>
        public static T GetValue<T>(this string name) where T : struct, Enum
        {
            // Case is ignored, so "info" finds MsgType.INFO; an unknown name gives default(T), the
            // value 0 whether or not a member has it.
            return Enum.TryParse(name, true, out T value) ? value : default(T);
        }

        public static T[] GetValues<T>() where T : struct, Enum
        {
            return Enum.GetValues<T>();
        }

        public static string GetName<T>(this T value) where T : struct, Enum
        {
            return value.ToString();
        }
    }

    /// <summary>
    /// 数据转换, 无法转换时返回默认值
    /// </summary>
    public static class DataConver
    {
        private static T To<T>(object value, T def, Func<object, T> convert)
        {
            if (value == null || value is DBNull)
            {
                return def;
            }
            try
            {
                return convert(value);
            }
            catch (Exception)
            {
                // Any failed conversion, including overflow, falls back to def: "abc".ToInt()
                // gives 0 and 300.ToByte() gives 0.
                return def;
            }
        }

        public static int ToInt(this object value, int def = 0)
        {
            return To(value, def, v => Convert.ToInt32(v));
        }

        public static long ToLong(this object value, long def = 0)
        {
            return To(value, def, v => Convert.ToInt64(v));
        }

        public static short ToShort(this object value, short def = 0)
        {
            return To(value, def, v => Convert.ToInt16(v));
        }

        public static short ToInt16(this object value, short def = 0)
        {
            return ToShort(value, def);
        }

        public static long ToInt64(this object value, long def = 0)
        {
            return ToLong(value, def);
        }

        public static sbyte ToSByte(this object value, sbyte def = 0)
        {
            return To(value, def, v => Convert.ToSByte(v));
        }

        public static byte ToByte(this object value, byte def = 0)
        {
            return To(value, def, v => Convert.ToByte(v));
        }

        public static DateTime ToDateTime(this object value, DateTime def = default)
        {
            return To(value, def, v => Convert.ToDateTime(v));
        }

        public static bool ToBool(this object value, bool def = false)
        {
            // A string that bool.TryParse rejects is read as a number: "1" gives true, "0" gives
            // false, and "yes" makes ToDecimal throw, so def is returned.
            return To(value, def, v => v is string && !bool.TryParse((string)v, out _) ? Convert.ToDecimal(v) != 0 : Convert.ToBoolean(v));
        }
    }
}
