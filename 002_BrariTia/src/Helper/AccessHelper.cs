using System;
using System.IO;

namespace BrariTia.Helper
{
    /// <summary>
    /// 通话记录的日志（BaseDirectory\Log\yyyyMMdd.txt）
    /// </summary>
    public class AccessHelper
    {
        private static readonly object logLock = new object();

        public static void WriteLog(string text)
        {
            lock (logLock)
            {
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
                Directory.CreateDirectory(dir);
                File.AppendAllText(Path.Combine(dir, DateTime.Now.ToString("yyyyMMdd") + ".txt"), string.Format("[{0:yyyy-MM-dd HH:mm:ss fff}]{1}\r\n", DateTime.Now, text));
            }
        }
    }
}
