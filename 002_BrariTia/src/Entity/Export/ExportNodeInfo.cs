/*
 * Describes one export task. It holds the where clause and sort settings used to select data, the
 * node, table, class, user, company, team and group ids, the execution state, file naming, counts,
 * an error message and device details. It is plain data: ints default to zero, strings to empty,
 * and ExportDate to the local time at construction.
 */
using System;

namespace BrariTia.Entity.Export
{
    public class ExportNodeInfo
    {
        public string StrWhere { get; set; } = string.Empty;

        public int NodeID { get; set; }

        public int TableID { get; set; }

        public int ClassID { get; set; }

        public int UserID { get; set; }

        public int CompanyID { get; set; }

        public int ExecuteState { get; set; }

        public int IsLimit { get; set; }

        public string SortName { get; set; } = string.Empty;

        public string SortMode { get; set; } = string.Empty;

        public string UserName { get; set; } = string.Empty;

        public string UserIcon { get; set; } = string.Empty;

        public DateTime ExportDate { get; set; } = DateTime.Now;

        /// <summary>
        /// A separate text field; nothing in this class derives it from ExportDate.
        /// </summary>
        public string ExportDateText { get; set; } = string.Empty;

        public string FileName { get; set; } = string.Empty;

        public string ExportName { get; set; } = string.Empty;

        public int ExportListCount { get; set; }

        public string ErrorMsg { get; set; } = string.Empty;

        public int TeamID { get; set; }

        public int GroupID { get; set; }

        public bool IsSync { get; set; }

        public int ChooseFieldsConfigID { get; set; }

        public int DownloadTimes { get; set; }

        public bool IsFromPrint { get; set; }

        public int DeviceSorce { get; set; }

        public string Suffix { get; set; } = string.Empty;

        public string DeviceName { get; set; } = string.Empty;

        public int IndexID { get; set; }

        public int IsExportDetail { get; set; }
    }
}
