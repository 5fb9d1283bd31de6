using System;
using System.IO;

namespace BrariTia.Helper
{
    /// <summary>
    /// 通话记录的日志：调用方已加上时间和换行，原样追加到程序的日志（log.txt）
    /// </summary>
    public class AccessHelper
    {
        public static void WriteLog(string text)
        {
            Base.Utils.WriteFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"), text);
        }
    }
}
