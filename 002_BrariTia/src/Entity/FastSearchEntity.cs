namespace BrariTia.Entity
{
   /// <summary>
   /// Holds no members. The quick-search types are declared below in this file.
   /// </summary>
   public class FastSearchEntity
    {
    }

    /// <summary>
    /// 快速搜索 数组对象
    /// </summary>
    public class FastSearchDataInfo
    {
        /// <summary>
        /// 表id
        /// </summary>
        public int tableid { get; set; }
        /// <summary>
        /// 搜索值
        /// </summary>
        public string searchinput { get; set; } = string.Empty;
        /// <summary>
        /// 字段key格式 queryCriteriaList[0].conditionVal
        /// </summary>
        public string fieldname { get; set; } = string.Empty;
        /// <summary>
        /// 查询条件id
        /// </summary>
        public string fastsearchfield { get; set; } = string.Empty;
        /// <summary>
        /// 搜索提示文字
        /// </summary>
        public string searchinputplaceholder { get; set; } = string.Empty;
    }

    /// <summary>
    /// 实体类接口 参数选择器 
    /// </summary>
    public class ParameterValue
    {
        /// <summary>
        /// Value and Text pair one option for the parameter selector, and Text defaults to empty.
        /// </summary>
        public int Value { get; set; }
        public string Text { get; set; } = string.Empty;
    }


}
