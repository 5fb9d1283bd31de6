/*
 * Provides static helpers for a Windows client: a device ID from the MAC address with a
 * file-stored GUID fallback, MD5 hex digests of strings, streams and files, a cached login token
 * bound to that GUID, detection of pending updates under UpdateTemp, file and folder deletion, and
 * opening URLs. GetDeviceID goes through GetMacAddress, which falls back to GetUUID on any
 * exception. GetLoginToken also calls GetUUID, so both share the GUID file in the application base
 * directory, which GetUUID creates on first use.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace BrariTia
{
    public class PubManage
    {


        /// <summary>
        /// 获取机器码
        /// </summary>
        /// <returns></returns>
        public static string GetMacAddress()
        {
            try
            {
                string result = "";
                // Queries WMI for every network adapter configuration; each instance with
                // IPEnabled true overwrites result, so the MAC of the last enabled adapter in
                // enumeration order is the one hashed.
                using (var mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                {
                    foreach (var mo in mc.GetInstances())
                    {
                        if ((bool)mo["IPEnabled"] == true)
                        {
                            result = mo["MacAddress"].ToString(); 
                        }
                        mo.Dispose();
                    }
                }
                // If no adapter is enabled, result stays empty and the empty string is hashed
                // instead.
                return GenerateMD5(result);
            }
            catch (Exception)
            { 
                // Any failure while reading the adapters, such as a null IPEnabled or MacAddress
                // value, switches the ID to the file-stored GUID, so the returned value then has a
                // different origin.
                return GetUUID();
            }
        }




        /// <summary>
        /// 获取机器码
        /// </summary>
        /// <returns></returns>
        public static string GetUUID()
        {
            //获取基本运行文件
            if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Web.Code.dll")))
            {
                // The file's whole text is returned unchanged, so content edited outside this
                // method becomes the ID.
                var v = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Web.Code.dll"));
                return v;
            }
            else
            {
                // The "N" format gives 32 hex digits with no hyphens, which keeps it apart from
                // the '-' separator that GetLoginToken splits on; writing it makes later calls
                // return the same value.
                string uuid = Guid.NewGuid().ToString("N");
                File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Web.Code.dll"), uuid);
                return uuid;
            }
        } 


        /// <summary>
        /// 获取设备ID 使用mac 地址最为设备识别码
        /// </summary>
        /// <returns></returns>
        public static string GetDeviceID()
        {
           return  GetMacAddress();
        }

		//加密mac地址
		public static string GenerateMD5(string txt)
        {
            //得到一个md5 加密类对象
            using (MD5 crypt = MD5.Create())
            {
                //参数必须是字节数组 byte[]
                byte[] strBytes = Encoding.Default.GetBytes(txt);

                //计算给定字符串字节数组的哈希值
                byte[] hashBytes = crypt.ComputeHash(strBytes);
               
                // Each byte becomes two lowercase hex digits, giving 32 characters for the 16-byte
                // hash. Because Encoding.Default is used above, the result can differ from
                // GenerateMD5New for non-ASCII text, since that method hashes UTF-8.
                StringBuilder strb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    strb.Append(hashBytes[i].ToString("x2"));
                }
                return strb.ToString();
            } 
        } 

        /// <summary>
        /// MD5 32位运算
        /// </summary>
        /// <param name="input"></param>
        /// <param name="isLower">是否是小写</param>
        /// <returns></returns>
        public static string GenerateMD5New(string input, bool isLower = true)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            } 
            using (MD5 crypt = MD5.Create())
            {
                // BitConverter yields uppercase pairs joined by hyphens, such as "0A-1B-…";
                // removing the hyphens leaves 32 uppercase characters, which are lowered only when
                // isLower is true.
                string hash = BitConverter.ToString(crypt.ComputeHash(Encoding.UTF8.GetBytes(input))).Replace("-", "");
                return isLower ? hash.ToLower() : hash;
            }
        }


        /// <summary>
        /// 计算文件MD5
        /// </summary>
        /// <param name="inputStream">输入流，可用于计算文件的MD5或者网络数据流</param>
        /// <returns>文件MD5的值</returns>
        public static string GenerateMD5(Stream inputStream)
        {
            using (MD5 crypt = MD5.Create())
            {
                // Hashes from the stream's current position to its end; the caller keeps
                // ownership, and the stream is not disposed here.
                byte[] hashBytes = crypt.ComputeHash(inputStream);

                StringBuilder strb = new StringBuilder();
                for (int i = 0; i < hashBytes.Length; i++)
                {
                    strb.Append(hashBytes[i].ToString("x2"));
                }
                return strb.ToString();
            }

        }



        /// <summary>
        /// 获取客户端本地缓存的密钥与机器码信息
        /// </summary>
        public static string GetLoginToken()
        {
            //获取上次登录成功的缓存
            if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Web.Cache.dll")))
            {
                var userlast = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Web.Cache.dll"));
                if (string.IsNullOrEmpty(userlast))
                {
                    return string.Empty; 
                }
                // Calling GetUUID creates the GUID file when it is missing, so even a lookup of
                // the token can write to disk.
                var uuid = PubManage.GetUUID();
                // The cache is expected as "token-uuid". A token that contains '-' gives more than
                // two parts and leads to an empty result, and the token is returned only when the
                // stored uuid equals the current one.
                string[] keystrs = userlast.Split('-');
                if (keystrs.Length == 2)
                {
                    if (keystrs[1] == uuid) 
                        return keystrs[0];//登陆密钥
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 删除存储的密钥
        /// </summary>
        public static void DeleteCache()
        {
            //获取上次登录成功的缓存
            if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Web.Cache.dll")))
            {
                File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Web.Cache.dll"));
            }
        }


        /// <summary>
        /// 判断是否是准备升级的 如果是升级文件准备成功 则提示用户 进行程序修复
        /// </summary>
        /// <param name="verid"></param>
        /// <returns></returns>
        public static bool IsUpdate(out int verid)
        {
            verid = 0;


            var cur = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            cur = cur.Substring(0, cur.Length - 2).Replace(".", "");
            if (int.TryParse(cur, out int curver))
            {
                var path = System.Windows.Forms.Application.StartupPath + "\\UpdateTemp\\";
                if (!System.IO.Directory.Exists(path))
                {
                    return false;
                }

                var di = new DirectoryInfo(path);

                // Each subdirectory whose name parses as an integer is compared with curver, and
                // the first greater one returns true with verid holding that number. A failed
                // TryParse sets verid to 0, so on a false result verid holds whatever the last
                // attempt left.
                foreach (var d in di.GetDirectories())
                {
                    if (int.TryParse(d.Name, out verid))
                    {
                        if (verid > curver)
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
            return false; 
        }

        /// <summary>
        /// 删除本地文件
        /// </summary>
        /// <param name="file"></param>
        public static void DeleteFile(string file)
        {
            if (File.Exists(file))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// 递归删除文件夹目录及文件
        /// </summary>
        /// <param name="path"></param>
        public static void DeleteFolder(string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }

            // Files are removed first and subfolders are emptied recursively because
            // Directory.Delete without the recursive flag needs an empty directory.
            string[] files = Directory.GetFiles(path); //先清空文件夹里面的所有文件
            foreach (string file in files)
            {
                System.IO.File.Delete(file);
            }
            string[] dirs = Directory.GetDirectories(path);//再清空文件夹里面的所有文件夹
            foreach (string dir in dirs)
            {
                DeleteFolder(dir);
            }
            Directory.Delete(path);//最后清空文件夹

        }


        /// <summary>
        /// 获取文件的MD5
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static string GetMD5(string file)
        {
            string fileMD5 = string.Empty;
            if (File.Exists(file))
            {
                using (FileStream Stream = File.Open(file, FileMode.Open, FileAccess.Read))
                {
                    using (MD5 md5 = MD5.Create())
                    {
                        fileMD5 = BitConverter.ToString(md5.ComputeHash(Stream));
                    }
                }
            }
            // A missing file yields an empty string. Otherwise the hyphenated uppercase hex
            // becomes 32 lowercase characters, the same form that GenerateMD5(Stream) returns.
            return fileMD5.Replace("-", "").ToLower();
        }




        /// <summary>
        /// 用浏览器打开制定的链接
        /// </summary>
        /// <param name="url"></param>
        public static void OpenInBrowers(string url)
        {
            // Setting UseShellExecute to true lets the shell open the URL with its default handler
            // instead of trying to start it as an executable.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });  
        }
    }
}
