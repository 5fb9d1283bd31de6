using System.Collections.Generic;
using System.IO;

namespace BrariTia.Helper
{
    /// <summary>
    /// 写 ini 文件（蓝牙服务的配置）：[section] 下的 key=value，没有则添加
    /// </summary>
    public class IniFileHelper
    {
        public string path;

        public IniFileHelper(string iniPath)
        {
            path = iniPath;
        }

        public void IniWriteValue(string section, string key, string value)
        {
            List<string> lines = File.Exists(path) ? new List<string>(File.ReadAllLines(path)) : new List<string>();
            int start = lines.FindIndex(x => x.Trim() == "[" + section + "]");
            if (start < 0)
            {
                lines.Add("[" + section + "]");
                lines.Add(key + "=" + value);
            }
            else
            {
                int end = lines.FindIndex(start + 1, x => x.Trim().StartsWith("["));
                if (end < 0)
                    end = lines.Count;
                int at = lines.FindIndex(start + 1, end - start - 1, x => x.Split('=')[0].Trim() == key);
                if (at >= 0)
                    lines[at] = key + "=" + value;
                else
                    lines.Insert(end, key + "=" + value);
            }
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            File.WriteAllLines(path, lines);
        }
    }
}
