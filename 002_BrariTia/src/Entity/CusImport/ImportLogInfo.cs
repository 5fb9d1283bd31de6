/*
 * Records one data import: who ran it, for which company, table and sheet, the file name, status,
 * total and success counts, the field mapping and parameters as JSON strings, and error details.
 * All strings default to empty and all numbers to zero.
 */
using System;

namespace BrariTia.Entity.CusImport
{
    /// <summary>
    /// 数据导入记录
    /// </summary>
    public class ImportLogInfo
    {
        public int ImportLogID { get; set; }

        public string ImportType { get; set; } = string.Empty;

        public int CompanyID { get; set; }

        public int TableID { get; set; }

        public int SheetNo { get; set; }

        public int CreateUserID { get; set; }

        public string FileName { get; set; } = string.Empty;

        public int Status { get; set; }

        public int TotalCount { get; set; }

        public int SuccessCount { get; set; }

        /// <summary>
        /// 导入时的映射字段
        /// </summary>
        public string Relation { get; set; } = string.Empty;

        /// <summary>
        /// 导入时的参数
        /// </summary>
        public string ParamJson { get; set; } = string.Empty;

        public string UserInfoJson { get; set; } = string.Empty;

        /// <summary>
        /// Set to the local time when the object is constructed. CreateTimeText is a separate
        /// string that this class does not fill from it.
        /// </summary>
        public DateTime CreateTime { get; set; } = DateTime.Now;

        public string CreateUserName { get; set; } = string.Empty;

        public bool IsCloseTips { get; set; }

        public string ErrorMsg { get; set; } = string.Empty;

        public string ErrorFilePath { get; set; } = string.Empty;

        public string UserIcon { get; set; } = string.Empty;

        public string CreateTimeText { get; set; } = string.Empty;

        public string GroupGuid { get; set; } = string.Empty;

        public bool IsFromQyWeChat { get; set; }

        /// <summary>
        /// IsCoverImport and IsAutoAddSup are int flags that default to 0.
        /// </summary>
        public int IsCoverImport { get; set; }

        public int IsAutoAddSup { get; set; }
    }
}
