/*
 * Static helpers for identity, login state, update detection, logging and small conversions.
 * Several values are kept in files beside the executable. These are a machine UUID that is
 * generated once and then reused, a login token stored as "token-uuid" that counts only when its
 * suffix equals that UUID, and an auto-login flag that is on when its file is absent. IsUpdate
 * compares the names of UpdateTemp subfolders with a number built from the assembly version.
 * GetMacAddress falls back to the UUID when the WMI query fails.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO.Compression;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Management;
using System.Net.Sockets;
using System.Web;
using System.Windows.Interop;
using System.Windows.Resources;

namespace TelroVel
{
    public class Utils
    {
        /// <summary>
        /// base64字符串转ImageSource
        /// </summary>
        /// <param name="base64String"></param>
        /// <returns></returns>
        public static ImageSource Base64StringToImageSource(string base64String)
        {
            // Invalid Base64 throws FormatException to the caller.
            byte[] bytes = Convert.FromBase64String(base64String);
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.StreamSource = stream;
                // OnLoad decodes the whole image inside EndInit, so the stream can be disposed
                // when the using block ends. Freeze lets the image be used from other threads.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        public static bool IsMobilePhone(string val)
        {
            // The string must be exactly eleven digits, starting with 1 followed by a non-zero
            // digit: "13800000000" matches and "10000000000" does not. IgnoreCase has no effect on
            // digits.
            return Regex.IsMatch(val, "^1[123456789]\\d{9}$", RegexOptions.IgnoreCase);
        }

        public static string Md532(string input, bool isLower = true)
        {
            if (input == null) throw new ArgumentNullException("input");

            using (MD5 md5 = MD5.Create())
            {
                // BitConverter yields uppercase pairs joined by hyphens. Removing the hyphens
                // leaves 32 hex characters, which are lowercased unless isLower is false.
                string hash = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(input)));
                hash = hash.Replace("-", "");
                return isLower ? hash.ToLower() : hash;
            }
        }

        /// <summary>
        /// 获取机器标识
        /// </summary>
        /// <returns></returns>
        public static string GetUUID()
        {
            // 写缓存文件 通过修改文件内容方式
            if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Web.Code.dll")))
            {
                // The stored text is returned as it is, without trimming.
                return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Web.Code.dll"));
            }
            else
            {
                // Format "N" gives 32 hex digits with no hyphens, so the UUID never contains '-'.
                // GetLoginToken relies on this when it splits the token.
                string str = Guid.NewGuid().ToString("N");
                File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Web.Code.dll"), str);
                return str;
            }
        }

        /// <summary>
        /// 获取设备标识
        /// </summary>
        /// <returns></returns>
        public static string GetDeviceID()
        {
            // 获得物理网卡的MAC地址 通过mac地址识别
            return GetMacAddress();
        }

        /// <summary>
        /// 获得物理网卡的MAC地址
        /// </summary>
        /// <returns></returns>
        public static string GetMacAddress()
        {
            try
            {
                string mac = "";
                using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                {
                    ManagementObjectCollection moc = mc.GetInstances();
                    foreach (ManagementObject mo in moc)
                    {
                        // With several adapters that have IP enabled, the last one wins. With
                        // none, mac stays empty, and every such machine gets the same hash of the
                        // empty string.
                        if ((bool)mo["IPEnabled"] == true)
                        {
                            mac = mo["MacAddress"].ToString();
                        }
                        mo.Dispose();
                    }
                }

                return Md532(mac, true);
            }
            catch (Exception)
            {
                // Any WMI failure, including a missing MacAddress value, switches the device ID to
                // the file-based UUID.
                return GetUUID();
            }
        }

        /// <summary>
        /// 获得操作系统
        /// </summary>
        /// <returns></returns>
        public static string GetOperatingSystem()
        {
            try
            {
                string operatingSystem = "";
                using (ManagementObjectSearcher osInfo = new ManagementObjectSearcher("select * from Win32_OperatingSystem"))
                {
                    foreach (ManagementObject os in osInfo.Get())
                    {
                        // Only the first instance's Caption is used.
                        operatingSystem = os["Caption"].ToString();
                        break;
                    }
                }

                // Produces the Caption followed by the OSVersion in brackets, URL-encoded in
                // GB2312, so non-ASCII characters become GB2312 %XX bytes.
                return HttpUtility.UrlEncode(operatingSystem + "[" + Environment.OSVersion.Version.ToString() + "]", Encoding.GetEncoding("GB2312"));
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取登录token
        /// </summary>
        /// <returns></returns>
        public static string GetLoginToken()
        {
            // 写缓存文件 存储登陆用户token值
            if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Web.Cache.dll")))
            {
                string loginToken = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Web.Cache.dll"));
                // 机器标识验证有没有换机器 如果换了机器 则需要重登录
                if (string.IsNullOrEmpty(loginToken) == false)
                {
                    string uuid = GetUUID();
                    // A stored value "abc-<uuid>" splits into two parts. A token that itself
                    // contains '-' gives more parts and is rejected. A regenerated UUID also
                    // rejects the token and forces a new login.
                    string[] tokenParts = loginToken.Split(new char[] { '-' });
                    if (tokenParts.Length == 2 && tokenParts[1] == uuid)
                    {
                        return tokenParts[0];
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 是否自动登录
        /// </summary>
        /// <returns></returns>
        public static bool IsAutoLogin()
        {
            // 未设置或已勾选自动登录
            return File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Web.AutoCheck.dll")) == false
                || (File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Web.AutoCheck.dll")) == "1");
        }

        /// <summary>
        /// 是否更新版本
        /// </summary>
        /// <returns></returns>
        public static bool IsUpdate(out int verid)
        {
            verid = 0;
            // 当前程序版本号
            string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            version = version.Substring(0, version.Length - 2).Replace(".", "");
            if (int.TryParse(version, out int currentVerid))
            {
                // 已发布新版本 需要更新 重启登录程序 完成更新操作
                string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateTemp");
                if (Directory.Exists(dir) == false)
                {
                    return false;
                }
                // GetDirectories does not guarantee an order, so the first qualifying folder is
                // returned, not necessarily the highest. Non-numeric folder names are skipped.
                // After a false result, verid may still hold the number of a lower folder, so
                // callers check the return value first.
                DirectoryInfo[] dfs = new DirectoryInfo(dir).GetDirectories();
                foreach (DirectoryInfo di in dfs)
                {
                    if (int.TryParse(di.Name, out verid))
                    {
                        if (verid > currentVerid)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="text"></param>
        public static void WriteLog(string text)
        {
            // Each entry is the time to the millisecond in brackets, followed by the text and
            // CRLF. The file is created on first use.
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log.txt"), string.Format("[{0:yyyy-MM-dd HH:mm:ss fff}]{1}\r\n", DateTime.Now, text));
        }

        public static void WriteFile(string file, string text)
        {
            // Append creates a missing file and writes at its end. No separator is added, so
            // callers supply their own line breaks.
            using (FileStream fs = new FileStream(file, FileMode.Append))
            {
                byte[] buffer = Encoding.UTF8.GetBytes(text);
                fs.Write(buffer, 0, buffer.Length);
            }
        }
    }
}
