/*
 * Converts loosely typed values, including null and DBNull, to basic types, returning 0, an empty
 * string, a default date or Guid.Empty instead of throwing when the text can't be parsed.
 */
using System;

namespace BrariTia.Base
{
    /// <summary>
    /// 类型转换：无法转换时返回默认值
    /// </summary>
    public class ConType
    {
        public static int ToInt32(object obj)
        {
            if (obj == null || obj is DBNull)
                return 0;
            if (obj is Enum)
                return Convert.ToInt32(obj);
            if (obj is bool b)
                return b ? 1 : 0;
            // Tries int first, then decimal truncated toward zero: "12" gives 12, "3.7" gives 3,
            // "-3.7" gives -3 and "abc" gives 0; a decimal outside the int range makes the cast
            // throw.
            return int.TryParse(obj.ToString(), out int i) ? i : decimal.TryParse(obj.ToString(), out decimal d) ? (int)d : 0;
        }

        public static string ToStr(object obj)
        {
            return obj == null || obj is DBNull ? string.Empty : obj.ToString();
        }

        public static bool ToBoolean(object obj)
        {
            string s = ToStr(obj).Trim();
            // Only "1" or "true" in any letter case is true; "yes", "0" and null are false.
            return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public static DateTime ToDateTime(object obj)
        {
            if (obj is DateTime dt)
                return dt;
            // Text that can't be parsed falls back to Constant.DefaultTime, 1900-01-01.
            return DateTime.TryParse(ToStr(obj), out dt) ? dt : Constant.DefaultTime;
        }

        public static decimal ToDecimal(object obj)
        {
            return decimal.TryParse(ToStr(obj), out decimal d) ? d : 0;
        }

        public static Guid ToGuid(object obj)
        {
            if (obj is Guid g)
                return g;
            return Guid.TryParse(ToStr(obj), out g) ? g : Guid.Empty;
        }

        /// <summary>
        /// 去掉结尾的字符串（如“自治州”）
        /// </summary>
        public static string TrimEnd(string s, string suffix)
        {
            if (string.IsNullOrEmpty(s) || string.IsNullOrEmpty(suffix) || !s.EndsWith(suffix))
                return s;
            // Removes one trailing copy only: ("a.bak.bak", ".bak") gives "a.bak".
            return s.Substring(0, s.Length - suffix.Length);
        }
    }
}
