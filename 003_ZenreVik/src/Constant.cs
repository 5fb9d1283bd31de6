/*
 * Static paths and server addresses shared by the updater; PrePath is the parent of the
 * application folder, for example C:\app\bin\ gives C:\app.
 */
using System;

namespace ZenreVik
{
    public class Constant
    {
        public static string CenterApi = "https://center.example";
        public static string CenterApiLocal = "http://local.center.example:1111";
        public static string MainPath = AppDomain.CurrentDomain.BaseDirectory;
        public static string PrePath = AppDomain.CurrentDomain.BaseDirectory.Substring(0, AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\').LastIndexOf("\\"));
    }
}
