/*
 * Shapes menu responses. SecondMenuResponseInfo and SubMenuResponse each pair a menu list with a
 * NoReadMsgCountInfo. That class holds a string total and a list of NoReadMsgApiInfo entries, each
 * carrying its own counts, icons, button switches and sort order.
 */
using System;
using System.Collections.Generic;

namespace BrariTia.Entity
{
    public class SecondMenuResponseInfo
    {
        /// <summary>
        /// MenuList is a public field, not a property, so serializers or bindings that read only
        /// properties will skip it; the same holds in SubMenuResponse.
        /// </summary>
        public List<SecondMenuInfo> MenuList = new List<SecondMenuInfo>();
        public NoReadMsgCountInfo NoReadMsgCount { get; set; } = new NoReadMsgCountInfo();
    }

    public class NoReadMsgCountInfo
    {
        public string noreadmsg { get; set; } = string.Empty;
        public List<NoReadMsgApiInfo> cusnoreadmsg { get; set; } = new List<NoReadMsgApiInfo>();
    }

    public class NoReadMsgApiInfo
    {
        public int Oid { get; set; }
        public string MsgName { get; set; } = string.Empty;
        public string ShowMsgName { get; set; } = string.Empty;
        public int TableID { get; set; }
        /// <summary>
        /// IsEnable starts at 1, while the other int switches start at 0.
        /// </summary>
        public int IsEnable { get; set; } = 1;
        public int IsCusMsg { get; set; }
        public string IconCode { get; set; } = string.Empty;
        public string IconClass { get; set; } = string.Empty;
        public string IconColor { get; set; } = string.Empty;
        public int MsgCount { get; set; }
        public int IsShowEnableBtn { get; set; }
        public int IsShowEditBtn { get; set; }
        public int IsShowDelBtn { get; set; }
        public int Sort { get; set; }
        /// <summary>
        /// CreateTime is set to the local time when the object is built.
        /// </summary>
        public DateTime CreateTime { get; set; } = DateTime.Now;
        public string ViewName { get; set; } = string.Empty;
        public string ConfigGuid { get; set; } = string.Empty;
        public int BusinessId { get; set; }
        public string TopMenuUri { get; set; } = string.Empty;
        public string TopName { get; set; } = string.Empty;
        public string AppName { get; set; } = string.Empty;
    }

    public class SubMenuResponse
    {
        public List<SubMenu> MenuList = new List<SubMenu>();
        public NoReadMsgCountInfo NoReadMsgCount { get; set; } = new NoReadMsgCountInfo();
    }

    public class SubMenu
    {
        public string id { get; set; } = string.Empty;
        public string name { get; set; } = string.Empty;
    }
}
