using System;
using System.Diagnostics;
using System.IO;

namespace ZenreVik
{
    /// <summary>
    /// 更新服务自身的文件：读取同目录 update.ini（源目录、目标目录、启动程序、show/hidden），
    /// 等待 ZenreVik 退出后复制，再启动程序
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            string[] lines = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "update.ini"));
            foreach (Process process in Process.GetProcessesByName("ZenreVik"))
            {
                process.WaitForExit();
            }
            int count = 0;
            bool hasupdate = false;
            Utils.CopyDirectory(lines[0], lines[1], ref count, ref hasupdate);
            ProcessStartInfo info = new ProcessStartInfo
            {
                FileName = lines[2]
            };
            if (lines[3] != "show")
            {
                info.WindowStyle = ProcessWindowStyle.Hidden;
                info.CreateNoWindow = true;
            }
            Process.Start(info);
        }
    }
}
