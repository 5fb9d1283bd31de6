/*
 * Resolves display names to IDs or region codes for hierarchical list fields.
 * GetListMultiCodeByName matches a name against the rows of a DataView in passes that get looser
 * each time. GetTxtTextPath and GetText cut each segment down to its part before '|'. FormatName
 * splits a region name into province, city and county, and both the cityid matching and
 * GetCityCode use that split to normalise names.
 */
using BrariTia.Base;
using BrariTia.Entity.CusImport;
using BrariTia.Helper;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace BrariTia.Manage
{
    public class MultilevelFileManage
    {
        /// <summary>
        /// Runs three passes in order: an exact match on Text, an exact match on TextPath, then any
        /// TextPath that contains the name. The first pass with exactly one hit returns that row's
        /// ID, and a pass with several hits stops with the "multiple matches" error. If no pass
        /// hits, the "not found" error is set and an empty string is returned.
        /// </summary>
        public static string GetListMultiCodeByName(string fieldName, string name, DataView dv, ref string errormsg)
        {
            // DataView.Table is the underlying table, so the view's row filter does not narrow the
            // candidates.
            var table = dv.Table;

            var listInfos = table.ToList<ListMultiInfo>();

            string text = string.Empty;

            // For cityid, both the input and every candidate go through FormatName and are
            // rejoined with '-'. Trimming '-' then drops empty leading or trailing parts, so
            // differently written forms of one region can compare equal.
            if (fieldName.ToLower() == "cityid")
            {
                name = string.Join("-", MultilevelFileManage.FormatName(name)).Trim('-');
            }

            List<ListMultiInfo> list = listInfos.Where(x => MultilevelFileManage.GetTxtTextPath(x.Text, fieldName) == name).ToList();
            if (list.Count == 1)
            {
                return list[0].ID;
            }
            if (list.Count > 1)
            {
                errormsg = "匹配到多个项目";
                return string.Empty;
            }

            list = listInfos.Where(x => MultilevelFileManage.GetTxtTextPath(x.TextPath, fieldName) == name).ToList();
            if (list.Count == 1)
            {
                return list[0].ID;
            }
            if (list.Count > 1)
            {
                errormsg = "匹配到多个项目";
                return string.Empty;
            }

            list = listInfos.Where(x => MultilevelFileManage.GetTxtTextPath(x.TextPath, fieldName).IndexOf(name) > -1).ToList();
            if (list.Count == 1)
            {
                return list[0].ID;
            }
            if (list.Count > 1)
            {
                errormsg = "匹配到多个项目";
                return string.Empty;
            }

            if (string.IsNullOrEmpty(text))
            {
                errormsg = "未匹配到对应项目";
            }

            return text;
        }

        private static string GetTxtTextPath(string textPath, string fieldName)
        {
            string text = GetTxtTextPath(textPath);
            if (fieldName.ToLower() == "cityid")
            {
                text = string.Join("-", MultilevelFileManage.FormatName(text)).Trim('-');
            }
            return text;
        }

        /// <summary>
        /// Splits on '-' and keeps the part of each segment before '|'. For example, "A|1-B|2"
        /// becomes "A-B". Trailing '-' characters are then trimmed.
        /// </summary>
        public static string GetTxtTextPath(string textPath)
        {
            string[] array = textPath.Split(new char[]
            {
                '-'
            });
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            Array.ForEach<string>(array, delegate (string x)
            {
                sb.Append(GetText(x) + "-");
            });
            return sb.ToString().TrimEnd(new char[]
            {
                '-'
            });
        }

        public static string GetText(string text)
        {
            return text.Split(new char[]
            {
                '|'
            })[0];
        }
        /// <summary>
        /// Returns the array {province, city, county}, with an empty string for any missing part.
        /// With '-', the segments are taken by position. Without it, the name is cut at 省 and then
        /// at 市 or 自治州.
        /// </summary>
        public static string[] FormatName(string name)
        {
            string province = string.Empty;
            string city = string.Empty;
            string county = string.Empty;

            if (name.IndexOf("-") > -1)
            {
                string[] array = name.Split(new char[] { '-' });
                if (array.Length != 0) province = array[0].TrimEnd('市').TrimEnd('省');
                if (array.Length > 1) city = ConType.TrimEnd(array[1].TrimEnd('市'), "自治州");
                if (array.Length > 2) county = ConType.TrimEnd(array[2], "自治县").TrimEnd('县').TrimEnd('市').TrimEnd('区');

                // For 上海, 北京, 重庆 and 天津, the second segment is treated as the county and city
                // becomes the province name.
                if ((province == "上海" || province == "北京" || province == "重庆" || province == "天津") && city != province)
                {
                    county = ConType.TrimEnd(city, "自治县").TrimEnd('县').TrimEnd('市').TrimEnd('区');
                    city = province;
                }
            }
            else
            {
                string[] array = name.Split(new char[] { '省' });
                if (array.Length > 1) province = array[0];

                // Only the first two pieces are used. For "广东省深圳市南山区", the remainder "深圳市南山区"
                // gives city 深圳, and the county comes from 南山区.
                array = array[array.Length - 1].Split(new string[] { "市", "自治州" }, StringSplitOptions.None);
                city = array[0];
                if (array.Length > 1)
                {
                    // 辉县 is kept whole because trimming its 县 would leave a single character.
                    if (array[1] == "辉县")
                    {
                        county = array[1];
                    }
                    else
                    {
                        county = ConType.TrimEnd(array[1], "自治县").TrimEnd('县').TrimEnd('市').TrimEnd('区');
                    }
                }
            }

            return new string[] { province, city, county };
        }

        /// <summary>
        /// Finds a region code in dic, which maps codes to names. Keys of length 2, 5 and 8 are
        /// matched for province, city and county. Each level must match exactly one key, and that
        /// key must start with the code found so far.
        /// </summary>
        public static string GetCityCode(string name, Dictionary<string, string> dic)
        {
            string code = string.Empty;

            if (string.IsNullOrEmpty(name)) return code;

            var arr = FormatName(name);

            var sheng = arr[0];
            var shi = arr[1];
            var xian = arr[2];

            if (!string.IsNullOrEmpty(sheng))
            {
                var sheng_items = dic.Where(x => x.Value.TrimEnd('市').TrimEnd('省') == sheng && x.Key.Length == 2).ToList();

                if (sheng_items.Count == 1)
                {
                    code = sheng_items[0].Key;
                }
            }

            if (!string.IsNullOrEmpty(shi))
            {
                // If the province did not resolve, code is empty, and StartsWith("") then accepts
                // every city key.
                var shi_items = dic.Where(x => ConType.TrimEnd(x.Value.TrimEnd('市'), "自治州") == shi && x.Key.Length == 5 && x.Key.StartsWith(code)).ToList();

                if (shi_items.Count == 1)
                {
                    code = shi_items[0].Key;
                }
            }

            if (!string.IsNullOrEmpty(xian))
            {
                var xian_items = dic.Where(x => ConType.TrimEnd(x.Value, "自治县").TrimEnd('县').TrimEnd('市').TrimEnd('区') == xian && x.Key.Length == 8 && x.Key.StartsWith(code)).ToList();

                if (xian_items.Count == 1)
                {
                    code = xian_items[0].Key;
                }
            }

            // If no level resolved, falls back to an entry whose name equals the raw input
            // exactly.
            if (string.IsNullOrEmpty(code))
            {
                var xian_items = dic.Where(x => x.Value == name).ToList();

                if (xian_items.Count == 1)
                {
                    code = xian_items[0].Key;
                }
            }

            // Shorter codes are padded with '0', so "44" becomes "44000000". Eight-character codes
            // and empty results are left as they are.
            if (code.Length == 2 || code.Length == 5) code = code.PadRight(8, '0');

            return code;
        }
    }
}
