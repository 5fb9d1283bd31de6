/*
 * Collects the stylesheets and external scripts that an HTML fragment references, in document
 * order. Each entry is the result of Utils.Get on the resolved URL, prefixed "style--" or
 * "script--".
 */
using BrariTia.Base;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace BrariTia.Helper
{
    public class JsHelper
    {
        public static string[] GetJsContent(string js, string origin)
        {
            var list = new List<string>();
            // The brackets form a character set, so any tag whose first letter is one of l, i, n,
            // k, |, s, c, r, p or t matches. The StartsWith checks below keep only tags that begin
            // with lowercase "<link" or "<script".
            var htmlTagRegex = new Regex("<[link|script].*?>", RegexOptions.IgnoreCase);
            var matches = htmlTagRegex.Matches(js);
            foreach (var match in matches)
            {
                string val = match.ToString();
                string src;
                //获取css（只取样式表，图标、预连接等 link 不取）
                if (val.StartsWith("<link"))
                {
                    if (val.IndexOf("stylesheet", System.StringComparison.OrdinalIgnoreCase) < 0)
                        continue;
                    var hrefRegex = new Regex("href=[\"'](.*?)[\"']", RegexOptions.IgnoreCase);
                    src = hrefRegex.Match(val).Groups[1].Value;
                    // Any href that does not start with "http", including a relative path, is
                    // appended to origin unchanged, so origin has to supply any slash that is
                    // needed.
                    if (!src.StartsWith("http"))
                    {
                        src = origin + src;
                    }
                    list.Add("style--" + Utils.Get(src));
                }
                //获取js
                else if (val.StartsWith("<script"))
                {
                    var hrefRegex = new Regex("src=[\"'](.*?)[\"']", RegexOptions.IgnoreCase);
                    src = hrefRegex.Match(val).Groups[1].Value;
                    //内联脚本没有 src
                    if (string.IsNullOrEmpty(src))
                        continue;
                    if (!src.StartsWith("http"))
                    {
                        src = origin + src;
                    }
                    list.Add("script--" + Utils.Get(src));
                }
            }
            return list.ToArray();
        }
    }
}
