/*
 * Wraps a list of CallInfoNew records with a status flag, an error message and a column string;
 * fieldcolumn describes one table header column.
 */
using System.Collections.Generic;

namespace BrariTia.Entity
{
    public class ClipboardCallInfo
    {
        public bool st { get; set; } = false;
        public List<CallInfoNew> data { get; set; } = new List<CallInfoNew>();
        public string errormsg { get; set; } = string.Empty;
        /// <summary>
        /// Unlike the other members, showColumns starts null.
        /// </summary>
        public string showColumns { get; set; }
    }

    public class fieldcolumn //分页的表头
    {
        public string Text { get; set; }
        public string FieldName { get; set; }
        public int Sort { get; set; }//点击列排序
        public bool IsFixed { get; set; }//是否固定列
        public bool IsLineFeed { get; set; }//换行
        public int IndexType { get; set; }
    }
}
