/*
 * Holds search-result and app-catalog data. LuceneSearchInfo is one indexed hit with its owner,
 * type, view, table and contact numbers. BaseAppInfo names an app and gives its icon and open
 * state. SystemAppInfo adds display switches, footer button text and code, a level, ordering and
 * install time.
 */
namespace BrariTia.Entity
{
    public class LuceneSearchInfo
    {
        public int indexid { get; set; }
        public string value { get; set; } = string.Empty;
        public string indextext { get; set; } = string.Empty;
        public int indexuserid { get; set; }
        public string indexusershowname { get; set; } = string.Empty;
        public int custype { get; set; }
        public string viewname { get; set; } = string.Empty;
        public int tableid { get; set; }
        public string linkman { get; set; } = string.Empty;
        public string mobilephone { get; set; } = string.Empty;
        public string workphone { get; set; } = string.Empty;
        /// <summary>
        /// isfreeze is an int rather than a bool; its values are not fixed here.
        /// </summary>
        public int isfreeze { get; set; }
    }

    public class BaseAppInfo
    {
        public string AppName { get; set; } = string.Empty;
        public string AppTitle { get; set; } = string.Empty;
        public string OriginalAppTitle { get; set; } = string.Empty;
        public string ModuleCode { get; set; } = string.Empty;
        public string IconClass { get; set; } = string.Empty;
        public string IconCode { get; set; } = string.Empty;
        public bool IsOpen { get; set; } = false;
        public bool IsSelfCreate { get; set; } = false;
    }

    public class SystemAppInfo : BaseAppInfo
    {
        public bool IsEditing { get; set; } = false;
        public bool IsOpenBtnDisabled { get; set; } = false;
        public bool IsOffLine { get; set; } = false;
        public bool IsSenior { get; set; } = false;
        public bool IsOnlyCall { get; set; } = false;
        public int Level { get; set; } = 0;
        public string Intro { get; set; } = string.Empty;
        public bool IsAddedServices { get; set; } = false;
        /// <summary>
        /// IsShow is the only SystemAppInfo flag that defaults to true; every other bool here,
        /// inherited ones included, starts false.
        /// </summary>
        public bool IsShow { get; set; } = true;
        public string FooterBtnText { get; set; } = string.Empty;
        public string FooterBtnCode { get; set; } = string.Empty;
        public bool IsHasFooterBtn { get; set; } = false;
        /// <summary>
        /// ModuleOrder and Order are two separate sort keys, both starting at 0.
        /// </summary>
        public int ModuleOrder { get; set; } = 0;
        public int Order { get; set; } = 0;
        public bool IsModuleModified { get; set; } = false;
        public bool IsHiddenMenu { get; set; } = false;
        /// <summary>
        /// InstallTime is a long starting at 0; this class does not set its unit.
        /// </summary>
        public long InstallTime { get; set; } = 0;
    }
}
