/*
 * Models export data as sheets, rows and cells. DataResponseInfo holds a lastid and a list of
 * sheets. Each sheet has a name, its column definitions (ExcelTableInfo) and its rows. Each row
 * has an index and a list of cells, and each cell gives its column index, merge name and text.
 * ExcelMerginInfo gives a rectangular merge range by its row and column bounds. The constructors
 * create the nested lists empty.
 */
using System.Collections.Generic;

namespace BrariTia.Entity.Export
{
    public class DataResponseInfo
    {
        public DataResponseInfo()
        {
            sheetList = new List<ClientExportSheetInfo>();
        }

        public int lastid { get; set; }

        public List<ClientExportSheetInfo> sheetList { get; set; }
    }

    public class ClientExportSheetInfo
    {
        public ClientExportSheetInfo()
        {
            ColumnList = new List<ExcelTableInfo>();
            RowDataInfoList = new List<RowDataInfo>();
        }

        public string SheetName { get; set; } = string.Empty;

        public List<ExcelTableInfo> ColumnList { get; set; }

        public List<RowDataInfo> RowDataInfoList { get; set; }
    }

    public class RowDataInfo
    {
        public int indexID { get; set; }
        public RowDataInfo()
        {
            CellDataInfoList = new List<CellDataInfo>();
        }

        /// <summary>
        /// A public field; the constructor sets it to a new empty list after the initializer has
        /// run.
        /// </summary>
        public List<CellDataInfo> CellDataInfoList = new List<CellDataInfo>();
    }

    public class CellDataInfo
    {
        public int columnIndex { get; set; }

        public string curMergeName { get; set; } = string.Empty;

        public string content { get; set; } = string.Empty;
    }

    public class ExcelTableInfo
    {
        /// <summary>
        /// Only MergeIndexName defaults to empty; the other string members start null.
        /// </summary>
        public string MergeIndexName { get; set; } = string.Empty;

        public string FieldName { get; set; }

        public string RealFieldName { get; set; }

        public string FieldText { get; set; }

        public string DataType { get; set; }

        public string RealDataType { get; set; }

        public int RealTabelId { get; set; }

        public bool IsMerge { get; set; }

        public string ExcelText { get; set; }

    }

    public class ExcelMerginInfo
    {
        public int IndexID { get; set; }

        public int RowBegin { get; set; }

        public int RowEnd { get; set; }

        public int ColBegin { get; set; }

        public int ColEnd { get; set; }
    }
}
