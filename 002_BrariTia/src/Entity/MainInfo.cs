/*
 * Collects what the main window starts with: top menus, user, role, group and company names,
 * unread counts, theme, fast-search fields, fast-add entries, the upload setting and user states.
 * Every list and nested object is created at construction, so a fresh instance has empty
 * collections rather than nulls. FastAddInfo describes one entry of the fast-add menu.
 */
using System.Collections.Generic;

namespace BrariTia.Entity
{
    /// <summary>
    /// 主界面默认值
    /// </summary>
    public class MainInfo
    {
        public List<IndexMenuInfo> TopMenuList { get; set; } = new List<IndexMenuInfo>();
        public string Icon { get; set; } = string.Empty;
        public string UserName { get; set; } = string.Empty;
        public string RoleName { get; set; } = string.Empty;
        public string GroupName { get; set; } = string.Empty;
        public string CompanyName { get; set; } = string.Empty;
        /// <summary>
        /// NoReadMsgCountInfo in turn creates its own list, so the unread counts on a new MainInfo
        /// are empty, not null.
        /// </summary>
        public NoReadMsgCountInfo NoReadMsgCount { get; set; } = new NoReadMsgCountInfo();
        public bool IsCreateMan { get; set; }
        public string Theme { get; set; } = string.Empty;//系统皮肤
        public List<FastSearcFieldModel> FastSearchFieldList { get; set; } = new List<FastSearcFieldModel>();//快速搜索的搜索类型
        public List<string> FastSearchDefaultFieldList { get; set; } = new List<string>();//上次快速搜索的搜索类型
        public bool FastShowSetting { get; set; }//新建联系人弹框
        public List<FastAddInfo> FastAddList { get; set; } = new List<FastAddInfo>();//新建联系人按钮下拉（包括上门签到等）

        public ClientInfo UploadSetting { get; set; } = new ClientInfo();
        public List<UserStateItemInfo> UserStateList { get; set; } = new List<UserStateItemInfo>();
    }

    public class FastAddInfo
    {
        public int ID { get; set; }
        public string Key { get; set; } = string.Empty;
        public string Parent { get; set; } = string.Empty;
        public string Title { get; set; } = string.Empty;
        /// <summary>
        /// PcEnable and AppEnable are separate flags, so one entry can be enabled on one side only.
        /// </summary>
        public bool PcEnable { get; set; }
        public bool AppEnable { get; set; }
        public string Path { get; set; } = string.Empty;
        public int Sort { get; set; }
        public bool IsList { get; set; }
        public string IconCode { get; set; } = string.Empty;
        public string IconClass { get; set; } = string.Empty;
        public string IconColor { get; set; } = string.Empty;
        public int TargetType { get; set; }//客户端使用的类型：项目 4
        public int Width { get; set; }//窗口宽度
        public int Height { get; set; }//窗口高度
    }
}
