/*
 * Input checks: IsNum accepts an optional minus sign and an optional decimal part ("-1.5" passes,
 * ".5" doesn't); IsMobilePhone uses the login program's check.
 */
using System.Text.RegularExpressions;

namespace BrariTia.Base
{
    public class UtilsCheck
    {
        public static bool IsNum(string val)
        {
            return !string.IsNullOrEmpty(val) && Regex.IsMatch(val, @"^-?\d+(\.\d+)?$");
        }

        public static bool IsMobilePhone(string val)
        {
            return TelroVel.Utils.IsMobilePhone(val);
        }
    }
}
