/*
 * Shared settings of the login program: the central API address, the per-server web address
 * formats and their current values, and the names of the files used to pass links, apps to open on
 * the phone and files to upload.
 */
namespace TelroVel
{
    public class Constant
    {
        public static string CenterApi = "https://center.example";
        public static bool IsLocal = false;
        /// <summary>
        /// {0} 为登录返回的 serverid
        /// </summary>
        public static readonly string WebUrlFormat = "https://{0}.crm.example";
        public static readonly string Web2UrlFormat = "https://{0}2.crm.example";
        /// <summary>
        /// Starts as the unfilled format, so {0} stays literal until something assigns a real
        /// address.
        /// </summary>
        public static string WebUrl = WebUrlFormat;
        public static string Web2Url = Web2UrlFormat;
        /// <summary>
        /// 外部调用参数（链接、showmain），主程序读取（与主程序 Constant 相同）
        /// </summary>
        public const string LINK_ARGUMENTS = "LinkArguments.dll";
        /// <summary>
        /// 在手机上打开的文件路径，一行一个
        /// </summary>
        public const string LINK_APP = "LinkApp.dll";
        /// <summary>
        /// 待上传的文件路径，一行一个
        /// </summary>
        public const string UPLOAD_FILE = "UploadFile.dll";
    }
}
