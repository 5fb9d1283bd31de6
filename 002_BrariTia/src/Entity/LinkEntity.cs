/*
 * Data carriers for shortcuts and link lists. LinkParaInfo holds a shortcut's name, icon and
 * argument text. LinkInfo holds an integer offline value and a list of LinkItemInfo entries, each
 * with numeric ids and string fields; strings start empty and the list starts empty, not null.
 */
using System.Collections.Generic;

namespace BrariTia.Entity
{
    class LinkEntiry
    {
    }

    /// <summary>
    /// 创建快捷方式时传递的参数类
    /// </summary>
    public class LinkParaInfo
    {
        public string LinkName { get; set; } = string.Empty;
        public string LinkIcon { get; set; } = string.Empty;
        public string LinkArguments { get; set; } = string.Empty;
    }

    public class LinkItemInfo
    {
        public int linktype { get; set; }
        public int tableid { get; set; }
        public int indexid { get; set; }
        public int messageid { get; set; }
        public string name { get; set; } = string.Empty;
        public string url { get; set; } = string.Empty;
        public string param1 { get; set; } = string.Empty;
        public string touseridsec { get; set; } = string.Empty;
        public string timestamp { get; set; } = string.Empty;
    }

    public class LinkInfo
    {
        public int offline { get; set; }
        public List<LinkItemInfo> itemlist { get; set; } = new List<LinkItemInfo>();
    }

}
