/*
 * Static helpers for the updater: a blocking HTTP GET that returns the body as UTF-8 text, an MD5
 * file hash in lowercase hex, a recursive copy that sets aside any ZenreVik folder, and a
 * recursive delete.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace ZenreVik
{
    public class Utils
    {
        /// <summary>
        /// Non-success statuses throw WebException from GetResponse; the body is read as UTF-8
        /// whatever charset the server declares.
        /// </summary>
        public static string Get(string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return sr.ReadToEnd();
            }
        }
        /// <summary>
        /// The hash is BitConverter's dashed hex with the dashes removed and lowercased, for
        /// example AB-CD becomes abcd.
        /// </summary>
        public static string GetMD5(string file)
        {
            string md5 = string.Empty;
            if (File.Exists(file))
            {
                using (var fs = File.OpenRead(file))
                {
                    using (var md5Inst = MD5.Create())
                    {
                        byte[] hash = md5Inst.ComputeHash(fs);
                        md5 = BitConverter.ToString(hash);
                    }
                }
            }
            return md5.Replace("-", "").ToLower();
        }
        /// <summary>
        /// Has the same 501-directory cap as the window's copy. A folder named ZenreVik at any
        /// depth is not copied and sets hasupdate instead.
        /// </summary>
        public static void CopyDirectory(string sourceDirPath, string saveDirPath, ref int count, ref bool hasupdate)
        {
            if (count > 500)
                return;
            count = count + 1;
            if (!Directory.Exists(saveDirPath))
            {
                Directory.CreateDirectory(saveDirPath);
            }
            string[] files = Directory.GetFiles(sourceDirPath);
            foreach (string file in files)
            {
                string targetFilePath = saveDirPath + "\\" + Path.GetFileName(file);
                File.Copy(file, targetFilePath, true);
            }
            string[] dirs = Directory.GetDirectories(sourceDirPath);
            foreach (string dir in dirs)
            {
                if(Path.GetFileName(dir)== "ZenreVik")
                {
                    hasupdate = true;
                    continue;
                }
                CopyDirectory(dir, saveDirPath + "\\" + Path.GetFileName(dir),ref count,ref hasupdate);
            }
        }

        /// <summary>
        /// A missing path is a no-op. Files go first and subfolders depth-first, since
        /// Directory.Delete without recursion needs an empty folder.
        /// </summary>
        public static void DeleteFolder(string path)
        {
            if (!Directory.Exists(path)) return;
            foreach (string d in Directory.GetFiles(path))
            {
                File.Delete(d);
            }
            foreach (string d in Directory.GetDirectories(path))
            {
                DeleteFolder(d);
            }
            Directory.Delete(path);
        }
        /// <summary>
        /// Cuts at the last backslash, for example C:\a\b gives C:\a; a path with no backslash
        /// makes Substring throw.
        /// </summary>
        public static string GetPrePath(string path)
        {
            return path.Substring(0, path.LastIndexOf("\\"));
        }
    }
}
