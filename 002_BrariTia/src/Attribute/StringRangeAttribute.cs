/*
 * Checks that a property value's length, as measured by Utils.StringLen, lies in the inclusive
 * range min to max, and builds a default error message from max.
 */
using BrariTia.Base;
using System;

namespace BrariTia.Attribute
{
    /// <summary>
    /// 标记长度范围
    /// </summary>
    public class StringRangeAttribute : BaseAttribute
    {
        //定义最小长度
        public int min { get; set; }
        //定义最大长度
        public int max { get; set; }

        public override string error
        {
            get
            {
                if (base.error != null) return base.error;
                // Uses integer division, so max 21 gives 21 English characters or 10 Chinese
                // characters.
                return string.Format("超长，不能大于{0}个英文字符或{1}个中文汉字", max, max / 2);
            }
            set => base.error = value;
        }

        public override bool Validate(object value)
        {
            int l = Utils.StringLen(value.ToString());
            return l >= min && l <= max;
        }
    }
}
