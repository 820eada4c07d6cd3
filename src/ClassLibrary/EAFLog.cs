/*
 * Writes log lines to one file per Log object, each with the time to milliseconds, the MsgType
 * name in brackets and the message; the exception overloads pass ex.ToString() on, defaulting the
 * type to MsgType.异常.
 */
global using EAFLog = BaseLibrary.ClassLibrary.EAFLog;
using System;
using System.IO;

namespace BaseLibrary.ClassLibrary.EAFLog
{
    public enum MsgType
    {
        调试信息,
        异常,
        INFO,
        Error
    }

    /// <summary>
    /// 日志: 每条记录带时间和类型写入调用者指定的文件
    /// </summary>
    public class Log
    {
        public Log(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; }

        public void Write(string msg, MsgType msgType)
        {
            string dir = Path.GetDirectoryName(Path.GetFullPath(FileName));
            Directory.CreateDirectory(dir);
            // The lock is on this Log only, so two Log objects writing one file are not serialized
            // against each other.
            lock (this)
            {
                File.AppendAllText(FileName, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", DateTime.Now, msgType, msg, Environment.NewLine));
            }
        }

        public void Write(Exception ex)
        {
            Write(ex, MsgType.异常);
        }

        public void Write(Exception ex, MsgType msgType)
        {
            Write(ex.ToString(), msgType);
        }
    }
}
