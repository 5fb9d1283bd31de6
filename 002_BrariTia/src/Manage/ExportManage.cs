/*
 * Runs one export job on a background task and turns server data into a local .xlsx workbook that
 * is then reported back to the server. StartExport deserializes the node JSON and resets
 * pubWindow.exportInfo, which holds the running and stop flags, the error text, the first columns,
 * the row IDs, the row payloads, the view name and the output file name for the whole job. Rows
 * come from the server in pages of 100. Large jobs (over 50000 rows, table IDs 39 or 131) are
 * paged by a last-ID cursor; all other jobs fetch a comma-separated ID list first and request it
 * in chunks. Each page is written to one NPOI sheet per server sheet, with vertical merge ranges
 * tracked across pages in per-sheet dictionaries. GetAllData must run before the file is saved or
 * the log is updated, because it sets the viewName used in the file path and in the
 * UpdateExportLog URL.
 */
using BrariTia.Base;
using BrariTia.ClientEnum;
using BrariTia.Entity;
using BrariTia.Entity.Export;
using BrariTia.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace BrariTia.Manage
{
    /// <summary>
    /// Coordinates one export. Instances keep no per-job state of their own; everything for a job
    /// lives in locals of StartExport and in pubWindow.exportInfo.
    /// </summary>
    public class ExportManage
    {
        /// <summary>
        /// Used only to read userIdSec for the GetAllData request.
        /// </summary>
        private MainWindow window;
        /// <summary>
        /// Owns exportInfo, which StartExport replaces at the start of each job and every other
        /// method reads or writes.
        /// </summary>
        private PubWindow pubWindow;
        public ExportManage(MainWindow _window, PubWindow _pubWindow)
        {
            window = _window;
            pubWindow = _pubWindow;
        }
        public void StartExport(string nodeJson)
        {
            // The work runs on a thread-pool task, so StartExport returns at once; progress,
            // errors and completion are visible only through pubWindow.exportInfo, chiefly
            // IsRunning, which the finally block always resets.
            Task.Run(() =>
            {
                // Declared outside the try so the catch block can still report failure to the
                // server, but only once deserialization has succeeded and this is no longer null.
                ExportNodeInfo exportNodeInfo = null;
                try
                {
                    // A fresh ExportInfo is created for each job, so the stop flag, error, column
                    // list, ID list and data list of any earlier job are discarded.
                    pubWindow.exportInfo = new ExportInfo();
                    pubWindow.exportInfo.IsRunning = true;
                    string allDataStr = string.Empty;
                    exportNodeInfo = JsonConvert.DeserializeObject<ExportNodeInfo>(nodeJson);
                    // totalCount decides which paging path runs and bounds the loop of the last-ID
                    // path.
                    pubWindow.exportInfo.totalCount = exportNodeInfo.ExportListCount;
                    //分页获取数据保存在本地
                    IWorkbook workbook = new XSSFWorkbook();
                    // Both styles are created once per workbook and shared by every header or data
                    // cell, instead of one new style per cell.
                    ICellStyle headerCellStyle = GetHeaderCellStyle(workbook);
                    ICellStyle exportCellStyle = GetCellStyle(workbook, 9);
                    // Per-sheet map from each lower-cased merge index name to the value that name
                    // had in the last row written.
                    Dictionary<string, Dictionary<string, int>> mergeIndexList = new Dictionary<string, Dictionary<string, int>>();
                    // Per-sheet merge ID of the last merged cell written; a change of this value
                    // closes the current merge group. It starts at 0 for each sheet.
                    Dictionary<string, int> curMergeNameDic = new Dictionary<string, int>();
                    // Per-sheet count of data rows already written; row 0 is the header, so the
                    // next data row is this count plus 1, and the count carries over between
                    // pages.
                    Dictionary<string, int> rowIndexList = new Dictionary<string, int>();

                    // Closed merge ranges waiting to be added to the sheet at the end of the
                    // current page.
                    Dictionary<string, List<ExcelMerginInfo>> mergeInfoList = new Dictionary<string, List<ExcelMerginInfo>>();
                    // Ranges of the merge group still open; they are kept across pages so a group
                    // that spans a page boundary stays one range.
                    Dictionary<string, List<ExcelMerginInfo>> mergeInfoListTemp = new Dictionary<string, List<ExcelMerginInfo>>();

                    // True only when the last-ID path ran; otherwise the ID-list path below runs.
                    bool isExportedByLastID = false;
                    // The last-ID path is taken only when both conditions hold; over 50000 rows
                    // with another table ID falls through to the ID-list path.
                    if (pubWindow.exportInfo.totalCount > 50000)
                    {
                        if (exportNodeInfo.TableID == 39 || exportNodeInfo.TableID == 131)
                        {
                            isExportedByLastID = true;
                            // Here GetAllData is called for its side effect of setting viewName;
                            // its returned ID list is not used by this path.
                            allDataStr = GetAllData(exportNodeInfo.NodeID, pubWindow.exportInfo.totalCount);
                            // Cursor sent to the server; -1 asks for the first page, and each
                            // response returns the last ID it covered.
                            int lastLastID = -1;
                            //以第一个sheet作为主键 查分页数据
                            for (int limitIndex = 0; limitIndex < pubWindow.exportInfo.totalCount; limitIndex = limitIndex + 100)
                            {
                                //取消导出
                                if (pubWindow.exportInfo.IsStop)
                                {
                                    pubWindow.exportInfo.ExportError = "取消导出";
                                    break;
                                }
                                string getDataUrl = Constant.Web2Url + "/Api/NewClient/Export/GetDataByLastID.aspx?";
                                Dictionary<string, string> paraDic = new Dictionary<string, string>();
                                paraDic.Add("node", nodeJson);
                                paraDic.Add("lastid", ConType.ToStr(lastLastID));
                                ResponseUrlInfo obj = JsonConvert.DeserializeObject<ResponseUrlInfo>(Utils.Post(getDataUrl, paraDic));
                                if (obj.st)
                                {
                                    // obj.data arrives as an untyped object and is re-serialized
                                    // so it can be deserialized as the concrete response type.
                                    DataResponseInfo dataResponseInfo = JsonConvert.DeserializeObject<DataResponseInfo>(JsonConvert.SerializeObject(obj.data));
                                    bool isLastRequest = false;
                                    // If the server returns the same last ID that was sent, no
                                    // further pages remain. The current page is still written, and
                                    // the loop ends after it.
                                    if (dataResponseInfo.lastid == lastLastID)
                                    {
                                        isLastRequest = true;
                                    }
                                    else
                                    {
                                        lastLastID = dataResponseInfo.lastid;
                                    }
                                    //组装列Excel列头
                                    if (limitIndex == 0)
                                    {
                                        // For table 39 with exactly three sheets, the first
                                        // sheet's columns are kept only when the third sheet has a
                                        // column with the same FieldName, stopping at 10 columns.
                                        // For all other cases, the first 10 columns of the first
                                        // sheet are taken.
                                        if (exportNodeInfo.TableID == 39 && dataResponseInfo.sheetList.Count == 3)
                                        {
                                            ClientExportSheetInfo firstSheetInfo = dataResponseInfo.sheetList[0];
                                            ClientExportSheetInfo contactSheetInfo = dataResponseInfo.sheetList[2];
                                            foreach (ExcelTableInfo column in firstSheetInfo.ColumnList)
                                            {
                                                if (pubWindow.exportInfo.ColumnList.Count >= 10)
                                                {
                                                    break;
                                                }
                                                //移除其它表中相同id的列 以保证列宽一整致行
                                                if (contactSheetInfo.ColumnList.Any(x => x.FieldName == column.FieldName))
                                                {
                                                    pubWindow.exportInfo.ColumnList.Add(column);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            if (dataResponseInfo.sheetList.Count > 0)
                                            {
                                                pubWindow.exportInfo.ColumnList.AddRange(dataResponseInfo.sheetList[0].ColumnList.Take(10));
                                            }
                                        }
                                    }
                                    //按sheet分页获取数据
                                    foreach (ClientExportSheetInfo dataInfo in dataResponseInfo.sheetList)
                                    {
                                        // The five per-sheet entries are created the first time a
                                        // sheet name appears, so their values persist across pages
                                        // for that sheet.
                                        if (!rowIndexList.ContainsKey(dataInfo.SheetName))
                                        {
                                            rowIndexList.Add(dataInfo.SheetName, 0);
                                        }
                                        if (!mergeIndexList.ContainsKey(dataInfo.SheetName))
                                        {
                                            mergeIndexList.Add(dataInfo.SheetName, new Dictionary<string, int>());
                                        }
                                        if (!curMergeNameDic.ContainsKey(dataInfo.SheetName))
                                        {
                                            curMergeNameDic.Add(dataInfo.SheetName, 0);
                                        }
                                        if (!mergeInfoList.ContainsKey(dataInfo.SheetName))
                                        {
                                            mergeInfoList.Add(dataInfo.SheetName, new List<ExcelMerginInfo>());
                                        }
                                        if (!mergeInfoListTemp.ContainsKey(dataInfo.SheetName))
                                        {
                                            mergeInfoListTemp.Add(dataInfo.SheetName, new List<ExcelMerginInfo>());
                                        }
                                        ISheet sheet = null;
                                        //组装行Excel列头
                                        if (limitIndex == 0)
                                        {
                                            sheet = workbook.CreateSheet(dataInfo.SheetName);
                                            IRow headerRow = sheet.CreateRow(0);
                                            headerRow.Height = rowHeight;
                                            int headerColumnIndex = 0;
                                            foreach (ExcelTableInfo column in dataInfo.ColumnList)
                                            {
                                                ICell headerCell = headerRow.CreateCell(headerColumnIndex);
                                                headerCell.CellStyle = headerCellStyle;
                                                headerCell.SetCellValue(column.ExcelText);
                                                headerColumnIndex = headerColumnIndex + 1;
                                                //处理合并单元格
                                                string curMergeIndexName = column.MergeIndexName.ToLower();
                                                if (column.IsMerge && !mergeIndexList[dataInfo.SheetName].Keys.Contains(curMergeIndexName))
                                                {
                                                    mergeIndexList[dataInfo.SheetName].Add(curMergeIndexName, 0);
                                                }
                                            }
                                        }

                                        //获取当前汇出
                                        sheet = workbook.GetSheet(dataInfo.SheetName);

                                        foreach (RowDataInfo row in dataInfo.RowDataInfoList)
                                        {
                                            // Row numbers continue from the sheet's running count.
                                            // If the first page wrote 100 rows, the first row of
                                            // the next page is row 101.
                                            int curRowNum = rowIndexList[dataInfo.SheetName] + 1;
                                            IRow curRow = sheet.CreateRow(curRowNum);
                                            curRow.Height = rowHeight;
                                            JObject jSet = new JObject();
                                            foreach (CellDataInfo cell in row.CellDataInfoList)
                                            {
                                                int columnI = cell.columnIndex;
                                                // A column index of -1 marks a cell that has no
                                                // Excel column; it is skipped for writing, for the
                                                // payload and for merging.
                                                if (columnI == -1)
                                                {
                                                    continue;
                                                }
                                                // columnIndex is used directly as the position in
                                                // this sheet's ColumnList and as the Excel column
                                                // number, so the server must keep the two aligned.
                                                var column = dataInfo.ColumnList[columnI];
                                                string curMergeName = column.MergeIndexName.ToLower();
                                                //写入数据
                                                ICell curCell = curRow.CreateCell(columnI);
                                                curCell.CellStyle = exportCellStyle;
                                                curCell.SetCellValue(cell.content);
                                                //组装数据
                                                if (dataInfo.SheetName.IndexOf("联系人") == -1 && column.RealTabelId != 3)
                                                {
                                                    //新增payload存储 数据传递到分享页面
                                                    if (exportNodeInfo.TableID == 39)
                                                    {
                                                        jSet.Add(column.FieldName, cell.content);
                                                    }
                                                    else
                                                    {
                                                        // For other tables the key carries the column index
                                                        // as well, so two columns with the same FieldName
                                                        // give distinct keys, such as Name-2 and Name-5.
                                                        jSet.Add(column.FieldName + "-" + columnI, cell.content);
                                                    }
                                                }
                                                //处理合并单元格
                                                if (column.IsMerge)
                                                {
                                                    // The merge ID is the content of the first cell in
                                                    // this row whose curMergeName equals this column's
                                                    // merge name, converted to an int.
                                                    int curMergeIndexID = ConType.ToInt32(row.CellDataInfoList.FirstOrDefault(x => x.curMergeName == curMergeName).content);
                                                    //判断当前索引是否已结束 合并单元格
                                                    if (curMergeNameDic[dataInfo.SheetName] != curMergeIndexID)
                                                    {
                                                        HandleMerginInfo(mergeInfoList[dataInfo.SheetName], mergeInfoListTemp[dataInfo.SheetName]);
                                                    }
                                                    // Ranges are matched by merge ID and column
                                                    // together, so each merged column of a group keeps
                                                    // its own vertical range.
                                                    ExcelMerginInfo mergeModel = mergeInfoListTemp[dataInfo.SheetName].Where(m => m.IndexID == curMergeIndexID && m.ColBegin == columnI).FirstOrDefault();
                                                    if (mergeModel == null)
                                                    {
                                                        mergeInfoListTemp[dataInfo.SheetName].Add(new ExcelMerginInfo()
                                                        {
                                                            IndexID = curMergeIndexID,
                                                            RowBegin = curRowNum,
                                                            RowEnd = curRowNum,
                                                            ColBegin = columnI,
                                                            ColEnd = columnI
                                                        });
                                                    }
                                                    else
                                                    {
                                                        mergeModel.RowEnd = curRowNum;
                                                    }
                                                    curMergeNameDic[dataInfo.SheetName] = curMergeIndexID;
                                                }
                                            }
                                            // Only rows of sheets without 联系人 in their name add to
                                            // the shared ID list and payload list; IDs are
                                            // de-duplicated but payloads are not.
                                            if (dataInfo.SheetName.IndexOf("联系人") == -1)
                                            {
                                                if (!pubWindow.exportInfo.IDList.Contains(row.indexID))
                                                {
                                                    pubWindow.exportInfo.IDList.Add(row.indexID);
                                                }
                                                pubWindow.exportInfo.DataList.Add(jSet);
                                            }
                                            // After each row, every merge key of the sheet is set
                                            // to that row's value. The ?. gives null when the row
                                            // has no cell with that merge name.
                                            var keyStr = mergeIndexList[dataInfo.SheetName].Keys.ToArray();
                                            for (int j = 0; j < keyStr.Length; j++)
                                            {
                                                mergeIndexList[dataInfo.SheetName][keyStr[j]] = ConType.ToInt32(row.CellDataInfoList.FirstOrDefault(x => x.curMergeName == keyStr[j])?.content);
                                            }
                                            rowIndexList[dataInfo.SheetName] = rowIndexList[dataInfo.SheetName] + 1;
                                        }
                                        //追加剩余合并
                                        foreach (ExcelMerginInfo rangInfo in mergeInfoList[dataInfo.SheetName])
                                        {
                                            sheet.AddMergedRegion(new CellRangeAddress(rangInfo.RowBegin, rangInfo.RowEnd, rangInfo.ColBegin, rangInfo.ColEnd));
                                        }
                                        // Cleared after it is applied, so no region is added to
                                        // the sheet twice.
                                        mergeInfoList[dataInfo.SheetName].Clear();
                                        // Widths are recomputed over the whole sheet after every
                                        // page, so each page's new content can only widen a
                                        // column, up to the cap.
                                        SetExcelWidthAuto(sheet, dataInfo.ColumnList.Count - 1, true, 0);
                                    }
                                    //以第一个sheet作为数据查询结束标识
                                    if (isLastRequest || dataResponseInfo.sheetList.All(x => x.RowDataInfoList.Count == 0))
                                    {
                                        break;
                                    }
                                }
                                else
                                {
                                    // A server failure stops paging, and the error leads to the
                                    // failure branch after the loop, so no file is written.
                                    pubWindow.exportInfo.ExportError = obj.errormsg;
                                    break;
                                }
                            }
                        }

                    }
                    // The ID-list path runs for every job that did not use the last-ID cursor.
                    if (!isExportedByLastID)
                    {
                        // Passing 0 as totalcount asks for the full ID list; the same call sets
                        // viewName.
                        allDataStr = GetAllData(exportNodeInfo.NodeID, 0);
                        // If the ID list could not be fetched, the job is logged as failed at once
                        // and the task returns; the finally block still clears IsRunning.
                        if (!string.IsNullOrEmpty(pubWindow.exportInfo.ExportError))
                        {
                            //服务器端更新失败状态
                            exportNodeInfo.ErrorMsg = pubWindow.exportInfo.ExportError;
                            exportNodeInfo.ExecuteState = ConType.ToInt32(ExportStatus.Fail);
                            UpdateExportLog(exportNodeInfo);
                            return;
                        }
                        // The comma-separated list becomes ints through ConType.ToInt32, in server
                        // order, and is then requested in slices.
                        List<int> idList = allDataStr.Split(',').Select(x => ConType.ToInt32(x)).ToList();
                        int limitIndex = 0;
                        // The per-sheet state is reset so this path starts with empty row counters
                        // and merge lists.
                        mergeIndexList = new Dictionary<string, Dictionary<string, int>>();
                        curMergeNameDic = new Dictionary<string, int>();
                        rowIndexList = new Dictionary<string, int>();

                        mergeInfoList = new Dictionary<string, List<ExcelMerginInfo>>();
                        mergeInfoListTemp = new Dictionary<string, List<ExcelMerginInfo>>();
                        limitIndex = 0;
                        int limitMax = 100;
                        // The cursor moves by 100 per page. For 250 IDs the slices start at 0, 100
                        // and 200, and the loop ends when limitIndex reaches 300.
                        while (limitIndex < idList.Count)
                        {
                            //取消导出
                            if (pubWindow.exportInfo.IsStop)
                            {
                                pubWindow.exportInfo.ExportError = "取消导出";
                                break;
                            }
                            string getDataUrl = Constant.Web2Url + "/Api/NewClient/Export/GetData.aspx?";
                            Dictionary<string, string> paraDic = new Dictionary<string, string>();
                            paraDic.Add("node", nodeJson);
                            // Each request sends the node JSON again with up to 100 IDs joined by
                            // commas.
                            paraDic.Add("idlist", string.Join(",", idList.Skip(limitIndex).Take(limitMax)));
                            ResponseUrlInfo obj = JsonConvert.DeserializeObject<ResponseUrlInfo>(Utils.Post(getDataUrl, paraDic));
                            if (obj.st)
                            {
                                DataResponseInfo dataResponseInfo = JsonConvert.DeserializeObject<DataResponseInfo>(JsonConvert.SerializeObject(obj.data));
                                //组装列Excel列头
                                if (limitIndex == 0)
                                {
                                    if (exportNodeInfo.TableID == 39 && dataResponseInfo.sheetList.Count == 3)
                                    {
                                        ClientExportSheetInfo firstSheetInfo = dataResponseInfo.sheetList[0];
                                        ClientExportSheetInfo contactSheetInfo = dataResponseInfo.sheetList[2];
                                        foreach (ExcelTableInfo column in firstSheetInfo.ColumnList)
                                        {
                                            if (pubWindow.exportInfo.ColumnList.Count >= 10)
                                            {
                                                break;
                                            }
                                            //移除其它表中相同id的列 以保证列宽一整致行
                                            if (contactSheetInfo.ColumnList.Any(x => x.FieldName == column.FieldName))
                                            {
                                                pubWindow.exportInfo.ColumnList.Add(column);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (dataResponseInfo.sheetList.Count > 0)
                                        {
                                            //取首页前10列汇出顶部
                                            pubWindow.exportInfo.ColumnList.AddRange(dataResponseInfo.sheetList[0].ColumnList.Take(10));
                                        }
                                    }
                                    
                                }
                                //按sheet分页获取数据
                                foreach (ClientExportSheetInfo dataInfo in dataResponseInfo.sheetList)
                                {
                                    if (!rowIndexList.ContainsKey(dataInfo.SheetName))
                                    {
                                        rowIndexList.Add(dataInfo.SheetName, 0);
                                    }
                                    if (!mergeIndexList.ContainsKey(dataInfo.SheetName))
                                    {
                                        mergeIndexList.Add(dataInfo.SheetName, new Dictionary<string, int>());
                                    }
                                    if (!curMergeNameDic.ContainsKey(dataInfo.SheetName))
                                    {
                                        curMergeNameDic.Add(dataInfo.SheetName, 0);
                                    }
                                    if (!mergeInfoList.ContainsKey(dataInfo.SheetName))
                                    {
                                        mergeInfoList.Add(dataInfo.SheetName, new List<ExcelMerginInfo>());
                                    }
                                    if (!mergeInfoListTemp.ContainsKey(dataInfo.SheetName))
                                    {
                                        mergeInfoListTemp.Add(dataInfo.SheetName, new List<ExcelMerginInfo>());
                                    }
                                    ISheet sheet = null;
                                    //组装行Excel列头
                                    if (limitIndex == 0)
                                    {
                                        sheet = workbook.CreateSheet(dataInfo.SheetName);
                                        IRow headerRow = sheet.CreateRow(0);
                                        headerRow.Height = rowHeight;
                                        int headerColumnIndex = 0;
                                        foreach (ExcelTableInfo column in dataInfo.ColumnList)
                                        {
                                            ICell headerCell = headerRow.CreateCell(headerColumnIndex);
                                            headerCell.CellStyle = headerCellStyle;
                                            headerCell.SetCellValue(column.ExcelText);
                                            headerColumnIndex = headerColumnIndex + 1;
                                            //处理合并单元格
                                            string curMergeIndexName = column.MergeIndexName.ToLower();
                                            if (column.IsMerge && !mergeIndexList[dataInfo.SheetName].Keys.Contains(curMergeIndexName))
                                            {
                                                mergeIndexList[dataInfo.SheetName].Add(curMergeIndexName, 0);
                                            }
                                        }
                                    }
                                    //获取当前汇出
                                    sheet = workbook.GetSheet(dataInfo.SheetName);

                                    foreach (RowDataInfo row in dataInfo.RowDataInfoList)
                                    {
                                        // The row counter per sheet keeps numbering continuous
                                        // across slices, with the header fixed at row 0.
                                        int curRowNum = rowIndexList[dataInfo.SheetName] + 1;
                                        IRow curRow = sheet.CreateRow(curRowNum);
                                        curRow.Height = rowHeight;
                                        JObject jSet = new JObject();
                                        foreach (CellDataInfo cell in row.CellDataInfoList)
                                        {
                                            int columnI = cell.columnIndex;
                                            if (columnI == -1)
                                            {
                                                continue;
                                            }
                                            var column = dataInfo.ColumnList[columnI];
                                            string curMergeName = column.MergeIndexName.ToLower();
                                            //写入数据
                                            ICell curCell = curRow.CreateCell(columnI);
                                            curCell.CellStyle = exportCellStyle;
                                            curCell.SetCellValue(cell.content);
                                            //组装数据
                                            if (dataInfo.SheetName.IndexOf("联系人") == -1 && column.RealTabelId != 3)
                                            {
                                                //新增payload存储 数据传递到分享页面
                                                if (exportNodeInfo.TableID == 39)
                                                {
                                                    jSet.Add(column.FieldName, cell.content);
                                                }
                                                else
                                                {
                                                    jSet.Add(column.FieldName + "-" + columnI, cell.content);
                                                }
                                            }
                                            //处理合并单元格
                                            if (column.IsMerge)
                                            {
                                                // The group ID for this merged column comes from the
                                                // row's cell whose curMergeName equals the column's
                                                // lower-cased merge name.
                                                int curMergeIndexID = ConType.ToInt32(row.CellDataInfoList.FirstOrDefault(x => x.curMergeName == curMergeName).content);
                                                //判断当前索引是否已结束 合并单元格
                                                if (curMergeNameDic[dataInfo.SheetName] != curMergeIndexID)
                                                {
                                                    HandleMerginInfo(mergeInfoList[dataInfo.SheetName], mergeInfoListTemp[dataInfo.SheetName]);
                                                }
                                                ExcelMerginInfo mergeModel = mergeInfoListTemp[dataInfo.SheetName].Where(m => m.IndexID == curMergeIndexID && m.ColBegin == columnI).FirstOrDefault();
                                                if (mergeModel == null)
                                                {
                                                    mergeInfoListTemp[dataInfo.SheetName].Add(new ExcelMerginInfo()
                                                    {
                                                        IndexID = curMergeIndexID,
                                                        RowBegin = curRowNum,
                                                        RowEnd = curRowNum,
                                                        ColBegin = columnI,
                                                        ColEnd = columnI
                                                    });
                                                }
                                                else
                                                {
                                                    mergeModel.RowEnd = curRowNum;
                                                }
                                                curMergeNameDic[dataInfo.SheetName] = curMergeIndexID;
                                            }
                                        }
                                        if (dataInfo.SheetName.IndexOf("联系人") == -1)
                                        {
                                            if (!pubWindow.exportInfo.IDList.Contains(row.indexID))
                                            {
                                                pubWindow.exportInfo.IDList.Add(row.indexID);
                                            }
                                            pubWindow.exportInfo.DataList.Add(jSet);
                                        }
                                        var keyStr = mergeIndexList[dataInfo.SheetName].Keys.ToArray();
                                        for (int j = 0; j < keyStr.Length; j++)
                                        {
                                            mergeIndexList[dataInfo.SheetName][keyStr[j]] = ConType.ToInt32(row.CellDataInfoList.FirstOrDefault(x => x.curMergeName == keyStr[j])?.content);
                                        }
                                        rowIndexList[dataInfo.SheetName] = rowIndexList[dataInfo.SheetName] + 1;
                                    }
                                    //追加剩余合并
                                    foreach (ExcelMerginInfo rangInfo in mergeInfoList[dataInfo.SheetName])
                                    {
                                        sheet.AddMergedRegion(new CellRangeAddress(rangInfo.RowBegin, rangInfo.RowEnd, rangInfo.ColBegin, rangInfo.ColEnd));
                                    }
                                    mergeInfoList[dataInfo.SheetName].Clear();
                                    SetExcelWidthAuto(sheet, dataInfo.ColumnList.Count - 1, true, 0);
                                }
                                // The cursor moves only after a successful page; a failed response
                                // breaks out of the loop with the error set.
                                limitIndex = limitIndex + limitMax;
                                continue;
                            }
                            else
                            {
                                pubWindow.exportInfo.ExportError = obj.errormsg;
                                break;
                            }
                        }
                    }
                    // Any error, whether a cancel, a server message or a missing ID list, marks
                    // the job failed and skips saving the file.
                    if (!string.IsNullOrEmpty(pubWindow.exportInfo.ExportError))
                    {
                        exportNodeInfo.ErrorMsg = pubWindow.exportInfo.ExportError;
                        exportNodeInfo.ExecuteState = ConType.ToInt32(ExportStatus.Fail);
                    }
                    else
                    {
                        //追加最后一组合并
                        foreach (string sheetName in mergeInfoListTemp.Keys)
                        {
                            HandleMerginInfo(mergeInfoList[sheetName], mergeInfoListTemp[sheetName]);
                            foreach (ExcelMerginInfo rangInfo in mergeInfoList[sheetName])
                            {
                                workbook.GetSheet(sheetName).AddMergedRegion(new CellRangeAddress(rangInfo.RowBegin, rangInfo.RowEnd, rangInfo.ColBegin, rangInfo.ColEnd));
                            }
                        }
                        //写入汇出并生成E文件
                        string fileUploadPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Export", pubWindow.exportInfo.viewName, ConType.ToStr(exportNodeInfo.CompanyID));
                        if (!Directory.Exists(fileUploadPath))
                        {
                            Directory.CreateDirectory(fileUploadPath);
                        }
                        // The file name joins the user ID with a timestamp down to the
                        // millisecond, so repeated exports by one user get different files.
                        string filePath = Path.Combine(fileUploadPath, $"{exportNodeInfo.UserID}-{DateTime.Now.ToString("yyyyMMddHHmmssfff")}.xlsx");
                        using (FileStream fs = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                        {
                            workbook.Write(fs);
                        }
                        // Recording the path lets UpdateExportLog find and upload the file.
                        pubWindow.exportInfo.ExportFileName = filePath;
                        exportNodeInfo.ExecuteState = ConType.ToInt32(ExportStatus.Finish);
                    }
                    // The workbook is closed on both the success and the failure branch, but not
                    // when an exception is thrown.
                    workbook.Close();
                    //提示（只在导出完成时）
                    if (string.IsNullOrEmpty(pubWindow.exportInfo.ExportError))
                    {
                        // The message is shown only when no error was recorded, that is, after the
                        // file was saved.
                        MessageHelper.ShowSuccessInfo("", 3000);
                    }
                    //服务器端更新完成状态
                    UpdateExportLog(exportNodeInfo);
                }
                catch (Exception ex)
                {
                    // The full exception text goes into exportInfo and the log, while the server
                    // receives only the message.
                    pubWindow.exportInfo.ExportError = ex.ToString();
                    Utils.WriteLog(ex.ToString());
                    //服务器端更新失败状态
                    if (exportNodeInfo != null)
                    {
                        exportNodeInfo.ErrorMsg = ex.Message;
                        exportNodeInfo.ExecuteState = ConType.ToInt32(ExportStatus.Fail);
                        // A failure while reporting the failure is swallowed, so the finally block
                        // always runs and IsRunning is cleared.
                        try
                        {
                            UpdateExportLog(exportNodeInfo);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                finally
                {
                    pubWindow.exportInfo.IsRunning = false;
                }
            });
        }
        /// <summary>
        /// 更新状态
        /// </summary>
        /// <param name="info"></param>
        private void UpdateExportLog(ExportNodeInfo info)
        {
            // The URL carries the view name set by GetAllData, so this must run after it.
            string getDataUrl = Constant.Web2Url + $"/Api/NewClient/Export/UpdateExportLog.aspx?viewName={pubWindow.exportInfo.viewName}";
            MultipartFormDataContent multiform = new MultipartFormDataContent();
            //导出完成时上传文件
            if (info.ExecuteState == ConType.ToInt32(ExportStatus.Finish) && !string.IsNullOrEmpty(pubWindow.exportInfo.ExportFileName))
            {
                var fileBuffer = File.ReadAllBytes(pubWindow.exportInfo.ExportFileName);
                multiform.Add(new ByteArrayContent(fileBuffer), "file", Path.GetFileName(pubWindow.exportInfo.ExportFileName));
            }
            // The node, including ExecuteState and ErrorMsg, is sent as URL-encoded JSON in a form
            // field named node.
            multiform.Add(new StringContent(WebUtility.UrlEncode(JsonConvert.SerializeObject(info))), "node");
            HttpClient client = new HttpClient();
            // The request blocks on .Result. This is acceptable here because the method runs on
            // the background task started by StartExport.
            string responseResultStr = client.PostAsync(getDataUrl, multiform).Result.Content.ReadAsStringAsync().Result;
            client.Dispose();
            //反序列化对象
            ResponseUrlInfo responseResultInfo = JsonConvert.DeserializeObject<ResponseUrlInfo>(responseResultStr);
            // When the server accepts a finished job, another success message is shown with the
            // same arguments as in StartExport.
            if (responseResultInfo.st)
            {
                if (info.ExecuteState == ConType.ToInt32(ExportStatus.Finish))
                    MessageHelper.ShowSuccessInfo("", 3000);
            }
            else
            {
                // A rejected update is recorded only in exportInfo and does not change the
                // ExecuteState already sent.
                pubWindow.exportInfo.ExportError = responseResultInfo.errormsg;
            }
        }
        /// <summary>
        /// Fetches the job's IDs as one comma-separated string and stores the view name in
        /// exportInfo. On a server failure it sets ExportError and returns an empty string.
        /// </summary>
        private string GetAllData(int nodeid, int totalcount)
        {
            string allDataStr = string.Empty;
            // The request carries the user's userIdSec, the node ID and the row count; StartExport
            // passes 0 for the ID-list path and the real count for the last-ID path.
            string getExportDataUrl = $"{Constant.Web2Url}/Api/NewClient/Export/GetAllData.aspx?uids={window.userIdSec}&nodeid={nodeid}&totalcount={totalcount}";
            ResponseUrlInfo exportDataObj = JsonConvert.DeserializeObject<ResponseUrlInfo>(Utils.Get(getExportDataUrl));
            if (exportDataObj.st)
            {
                AllDataResponseInfo dataResponseInfo = JsonConvert.DeserializeObject<AllDataResponseInfo>(JsonConvert.SerializeObject(exportDataObj.data));
                allDataStr = dataResponseInfo.idList;
                pubWindow.exportInfo.viewName = dataResponseInfo.viewName;
            }
            else
            {
                pubWindow.exportInfo.ExportError = exportDataObj.errormsg;
            }
            return allDataStr;
        }
        /// <summary>
        /// 处理合并单元行
        /// </summary>
        /// <param name="mergeInfoList">总存储</param>
        /// <param name="mergeInfoListTemp">临时存储</param>
        private static void HandleMerginInfo(List<ExcelMerginInfo> mergeInfoList, List<ExcelMerginInfo> mergeInfoListTemp)
        {
            var tempArr = mergeInfoListTemp.Where(m => m.RowBegin != m.RowEnd).ToList();
            if (tempArr.Count > 0)
            {
                mergeInfoList.AddRange(tempArr);
            }
            mergeInfoListTemp.Clear();
        }
        /// <summary>
        /// Builds the header style: centered on both axes, with a bold 11-point font.
        /// </summary>
        private static ICellStyle GetHeaderCellStyle(IWorkbook workbook)
        {
            ICellStyle headerCellStyle = workbook.CreateCellStyle();
            headerCellStyle.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            headerCellStyle.VerticalAlignment = VerticalAlignment.Center;
            IFont headerFont = workbook.CreateFont();
            headerFont.IsBold = true;
            headerFont.FontHeightInPoints = 11;
            headerCellStyle.SetFont(headerFont);
            return headerCellStyle;
        }
        /// <summary>
        /// Builds the shared data cell style: a solid fill in the given palette color index,
        /// wrapped text, vertical centering, thin borders on all four sides in color index 22, and
        /// a data format looked up or created under the name text.
        /// </summary>
        private static ICellStyle GetCellStyle(IWorkbook workbook, short colorIndex)
        {
            IDataFormat dateFormat = workbook.CreateDataFormat();
            ICellStyle cellStyle = workbook.CreateCellStyle();
            cellStyle.FillForegroundColor = colorIndex;
            cellStyle.FillPattern = FillPattern.SolidForeground;
            cellStyle.WrapText = true;
            cellStyle.VerticalAlignment = VerticalAlignment.Center;
            cellStyle.BorderTop = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle.BorderRight = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle.BorderBottom = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle.BorderLeft = NPOI.SS.UserModel.BorderStyle.Thin;
            cellStyle.TopBorderColor = 22;
            cellStyle.RightBorderColor = 22;
            cellStyle.BottomBorderColor = 22;
            cellStyle.LeftBorderColor = 22;
            cellStyle.DataFormat = dateFormat.GetFormat("text");
            return cellStyle;
        }
        /// <summary>
        /// Sets each column width from 0 to allColumnIndex inclusive, so callers pass
        /// ColumnList.Count - 1. NPOI widths are in 1/256 of a character, so the current width is
        /// divided by 256 before comparing and multiplied by 256 when set.
        /// </summary>
        private static void SetExcelWidthAuto(ISheet sheet, int allColumnIndex, bool isAutoWidth, int columnWidth)
        {
            for (var i = 0; i <= allColumnIndex; i++)
            {
                var curWidth = sheet.GetColumnWidth(i) / 256;
                if (isAutoWidth)
                {
                    // Every row, including the header, is scanned. The width is the UTF-8 byte
                    // length of the cell text plus 1, and it is never smaller than the width
                    // already set. A cell reading 北京 is 6 bytes, giving width 7, which is set as
                    // 1792.
                    for (var rowI = 0; rowI <= sheet.LastRowNum; rowI++)
                    {
                        ICell cell = sheet.GetRow(rowI).GetCell(i);
                        if (cell != null)
                        {
                            int length = Encoding.UTF8.GetBytes(cell.ToString()).Length;
                            if (curWidth < (length + 1))
                            {
                                curWidth = length + 1;
                            }
                        }
                    }
                    // Auto widths are capped at 50 characters, so long text wraps under the
                    // wrap-text style instead of widening the column.
                    curWidth = (curWidth > 50) ? 50 : curWidth;
                }
                else
                {
                    // With auto width off, every column gets the fixed width passed in.
                    // StartExport always passes true, so this branch is not used there.
                    curWidth = columnWidth;
                }
                sheet.SetColumnWidth(i, curWidth * 256);
            }
        }
        /// <summary>
        /// Used as IRow.Height, which NPOI measures in twentieths of a point, so 500 gives rows 25
        /// points high for the header and for every data row.
        /// </summary>
        private static short rowHeight = 500;
    }
}
