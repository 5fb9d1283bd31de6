/*
 * Holds the state of one excel export: file and view names, column definitions, a total count,
 * error text, running and stop flags, row data as JObjects and a list of ids. AllDataResponseInfo
 * carries an id list and a view name, both as strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace BrariTia.Entity.Export
{
    /// <summary>
    /// excel导出对象
    /// </summary>
    public class ExportInfo
    {
        /// <summary>
        /// Makes sure the data, id and column lists start empty rather than null.
        /// </summary>
        public ExportInfo()
        {
            DataList = new List<JObject>();
            IDList = new List<int>();
            ColumnList = new List<ExcelTableInfo>();
        }

        public string ExportFileName { get; set; } = string.Empty;

        public string viewName { get; set; } = string.Empty;

        public List<ExcelTableInfo> ColumnList = new List<ExcelTableInfo>();

        public int totalCount { get; set; }

        public string ExportError { get; set; } = string.Empty;

        public bool IsRunning { get; set; }

        public List<JObject> DataList { get; set; }

        public List<int> IDList { get; set; }

        public bool IsStop { get; set; }

    }



    public class AllDataResponseInfo
    {
        public string idList { get; set; } = string.Empty;

        public string viewName { get; set; } = string.Empty;
    }
}
