using System;

namespace BrariTia.Entity
{
    /// <summary>
    /// One print job record. CreateTime is set to local time when the object is built, so a
    /// deserialized record keeps that value unless the payload carries its own CreateTime. String
    /// members default to empty, not null.
    /// </summary>
    public class PrintInfo
    {
        /// <summary>
        /// 打印列表ID
        /// </summary>
        public int PrintListID { get; set; }
        /// <summary>
        /// 打印公司id
        /// </summary>
        public int CompanyID { get; set; }
        /// <summary>
        /// 打印用户id
        /// </summary>
        public int UserID { get; set; }
        /// <summary>
        /// 打印表格id
        /// </summary>
        public int TableID { get; set; }
        /// <summary>
        /// 打印索引ID
        /// </summary>
        public int IndexID { get; set; }
        /// <summary>
        /// 打印索引标题
        /// </summary>
        public string IndexTitle { get; set; } = string.Empty;
        /// <summary>
        /// 打印文件类目ID
        /// </summary>
        public int ClassID { get; set; }
        /// <summary>
        /// 打印VIEW名称
        /// </summary>
        public string ViewName { get; set; } = string.Empty;
        /// <summary>
        /// 打印文件模板ID
        /// </summary>
        public int PrintTemplateID { get; set; }
        /// <summary>
        /// 打印状态
        /// </summary>
        public PrintStatusEnum PrintStatus { get; set; }
        /// <summary>
        /// 打印失败原因
        /// </summary>
        public string FailReason { get; set; } = string.Empty;
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; } = DateTime.Now;
    }
}
