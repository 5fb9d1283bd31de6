/*
 * General helpers for the main program. Network requests, logging and appending to files are
 * passed to the login program's methods. The rest handle file copies, JSON results for pages, text
 * cleanup, phone-number filters, size formatting, icon paths and embedded images.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace BrariTia.Base
{
    /// <summary>
    /// 通用方法；网络请求、日志与追加写文件交给登录程序的同名方法
    /// </summary>
    public class Utils
    {
        public static void WriteLog(string text)
        {
            TelroVel.Utils.WriteLog(text);
        }

        public static string Get(string url)
        {
            return TelroVel.HttpUtils.Get(url);
        }

        public static string Post(string url, Dictionary<string, string> postData)
        {
            return TelroVel.HttpUtils.Post(url, postData);
        }

        public static string Post(string url, string body, bool utf8)
        {
            return TelroVel.HttpUtils.Post(url, body, utf8);
        }

        public static void WriteFile(string file, string text)
        {
            TelroVel.Utils.WriteFile(file, text);
        }

        /// <summary>
        /// 复制文件；不覆盖时目标已存在则另起名 name(1).ext，返回实际使用的路径
        /// </summary>
        public static string CopyFile(string sourceFile, string destFile, bool overwrite)
        {
            // Tries name(1).ext, name(2).ext and so on, each built from the original name: if
            // report.pdf and report(1).pdf exist, report(2).pdf is used.
            if (!overwrite)
            {
                string dir = Path.GetDirectoryName(destFile);
                string name = Path.GetFileNameWithoutExtension(destFile);
                string ext = Path.GetExtension(destFile);
                for (int i = 1; File.Exists(destFile); i++)
                {
                    destFile = Path.Combine(dir, $"{name}({i}){ext}");
                }
            }
            // With overwrite true, the given path is used as is and replaced if it exists.
            File.Copy(sourceFile, destFile, overwrite);
            return destFile;
        }

        public static void DeleteFile(string file)
        {
            PubManage.DeleteFile(file);
        }

        /// <summary>
        /// 返回给页面的结果
        /// </summary>
        public static string ResponseUrlStr(string errorInfo, object data)
        {
            // success is true only when errorInfo is null or empty, e.g. ("", list) gives
            // {"success":true,"errorInfo":"","data":[...]}.
            return JsonConvert.SerializeObject(new
            {
                success = string.IsNullOrEmpty(errorInfo),
                errorInfo = errorInfo,
                data = data
            });
        }

        /// <summary>
        /// 去掉 html 标签
        /// </summary>
        public static string ClearHtml(string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;
            string text = Regex.Replace(html, "<[^>]*>", string.Empty);
            // &amp; is decoded last, so "&amp;lt;" becomes "&lt;" rather than "<".
            return text.Replace("&nbsp;", " ").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&amp;", "&");
        }

        /// <summary>
        /// 字符串长度：中文等非 ASCII 字符算 2
        /// </summary>
        public static int StringLen(string str)
        {
            int len = 0;
            foreach (char c in str ?? string.Empty)
            {
                // Any char above 127 counts as 2: "ab中" gives 4, and null gives 0.
                len += c > 127 ? 2 : 1;
            }
            return len;
        }

        /// <summary>
        /// 全角转半角
        /// </summary>
        public static string SBCCaseToNumberic(string input)
        {
            char[] c = (input ?? string.Empty).ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                // U+3000 becomes a space; U+FF01 to U+FF5E shift down by 0xFEE0 (65248) onto ASCII
                // 0x21 to 0x7E, e.g. 'Ａ' (U+FF21) becomes 'A'.
                if (c[i] == '\u3000')
                    c[i] = ' ';
                else if (c[i] > '\uFF00' && c[i] < '\uFF5F')
                    c[i] = (char)(c[i] - 65248);
            }
            return new string(c);
        }

        /// <summary>
        /// 手机号：去掉国家码 +86/86 与分隔符
        /// </summary>
        public static string MobilePhoneFilter(string mobile)
        {
            if (string.IsNullOrEmpty(mobile))
                return mobile;
            // Spaces, hyphens and ASCII or full-width brackets are dropped first, so "+86
            // 100-0000-0000" becomes "10000000000".
            string m = Regex.Replace(mobile, @"[\s\-\(\)（）]", string.Empty);
            // A bare 86 prefix is cut only when the string has 13 characters, i.e. 86 plus an
            // 11-digit number, so an 11-digit number that starts with 86 is kept.
            if (m.StartsWith("+86"))
                m = m.Substring(3);
            else if (m.StartsWith("0086"))
                m = m.Substring(4);
            else if (m.StartsWith("86") && m.Length == 13)
                m = m.Substring(2);
            return m;
        }

        /// <summary>
        /// 电话：只保留数字
        /// </summary>
        public static string PhoneFilter(string phone)
        {
            // null gives an empty string; "(010) 1234" gives "0101234".
            return Regex.Replace(phone ?? string.Empty, @"[^\d]", string.Empty);
        }

        public static string FormatBytesStr(long bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            double size = bytes;
            int unit = 0;
            // Divides by 1024 until the size is under 1024 or the unit is TB: 1536 gives "1.5KB"
            // and 500 gives "500B"; negative sizes stay in bytes.
            while (size >= 1024 && unit < units.Length - 1)
            {
                size /= 1024;
                unit++;
            }
            return unit == 0 ? $"{bytes}B" : $"{size:0.##}{units[unit]}";
        }

        /// <summary>
        /// 按扩展名取文件图标
        /// </summary>
        public static string UploadFileIconType(string filePath)
        {
            string type;
            // The extension is lowercased, so "A.DOCX" maps to word; a missing or unknown
            // extension gives other.
            switch (Path.GetExtension(filePath ?? string.Empty).ToLower())
            {
                case ".doc": case ".docx": case ".wps": type = "word"; break;
                case ".xls": case ".xlsx": case ".csv": type = "excel"; break;
                case ".ppt": case ".pptx": type = "ppt"; break;
                case ".pdf": type = "pdf"; break;
                case ".png": case ".jpg": case ".jpeg": case ".gif": case ".bmp": type = "image"; break;
                case ".zip": case ".rar": case ".7z": type = "zip"; break;
                case ".txt": type = "txt"; break;
                default: type = "other"; break;
            }
            return $"pack://application:,,,/images/file-{type}.png";
        }

        /// <summary>
        /// 以 ID 为子目录
        /// </summary>
        public static string GetIDPath(string id)
        {
            // "42" gives "\42" where the separator is a backslash.
            return Path.DirectorySeparatorChar + id;
        }

        /// <summary>
        /// 读取程序内的图片资源（如 images/signature.png）
        /// </summary>
        public static byte[] LoadEmbeddedImage(string path)
        {
            // The path is relative to the application's pack URI root, e.g. images/signature.png;
            // the whole resource is copied into memory and returned as bytes.
            using (Stream stream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/" + path)).Stream)
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }

        public class Date
        {
            /// <summary>
            /// 某年某月的天数
            /// </summary>
            public static int HowMonthDay(int year, int month)
            {
                // February 2024 gives 29; a month outside 1–12 throws.
                return DateTime.DaysInMonth(year, month);
            }
        }
    }
}
