/*
 * Program-wide settings of the main program: the web and net-disk addresses, the config file path,
 * link file names reused from the login program, the script injected into pages, the preview role,
 * date bounds and a shared WebView2 environment.
 */
using System;
using System.IO;
using Microsoft.Web.WebView2.Core;

namespace BrariTia.Base
{
    public class Constant
    {
        /// <summary>
        /// 网页地址，启动时按登录的 serverid 设置（与登录程序相同）
        /// </summary>
        public static string WebUrl = TelroVel.Constant.WebUrl;
        /// <summary>
        /// Copied once when the class is first used, so a later reassignment of the login program's
        /// value is not seen here.
        /// </summary>
        public static string Web2Url = TelroVel.Constant.Web2Url;
        /// <summary>
        /// 网盘接口
        /// </summary>
        public static string NetDiskApi = "https://netdisk.crm.example";
        /// <summary>
        /// 本地配置（json）
        /// </summary>
        public static string CONFIG = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config.json");
        /// <summary>
        /// These are constants, so the login program's values are built in when this code is
        /// compiled.
        /// </summary>
        public const string LINK_ARGUMENTS = TelroVel.Constant.LINK_ARGUMENTS;
        public const string LINK_APP = TelroVel.Constant.LINK_APP;
        public const string UPLOAD_FILE = TelroVel.Constant.UPLOAD_FILE;
        /// <summary>
        /// 页面创建时执行：页面以 winformBrower 调用客户端
        /// </summary>
        public static string INIT_JS = "window.winformBrower = window.chrome.webview.hostObjects.sync.winformBrower;";
        /// <summary>
        /// 预览角色
        /// </summary>
        public static int PreviewRoleID = 0;
        public static string PreviewRoleName = "";
        /// <summary>
        /// 导入日期的范围
        /// </summary>
        public static DateTime DefaultTime = new DateTime(1900, 1, 1);
        /// <summary>
        /// DefaultTime is also what ConType.ToDateTime returns for input it can't parse.
        /// </summary>
        public static DateTime MaxTime = new DateTime(9999, 12, 31);

        /// <summary>
        /// 存在 BaseDirectory\WebView2（固定版本运行时）时由主窗口创建；为空时使用默认环境
        /// </summary>
        public static CoreWebView2Environment CoreWebView2Environment;
    }
}
