/*
 * Exposes window-bound operations that each return a JSON envelope of success, errorInfo and,
 * usually, data, with success true only when no error message was collected. A chosen customer
 * spreadsheet is copied locally, uploaded to the web server and read. Import rows are then loaded
 * into, paged from and polled out of importInfo.ShowImportList on the PubWindow whose Name equals
 * windowName. Exports are started, streamed row by row and downloaded through exportInfo on that
 * same window, and print-queue actions go to PrintService under the main window's company and user
 * IDs. GetImportData or StartImport must run first, because both replace importInfo with a fresh
 * object that the polling, paging, stop and log methods then read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using BrariTia.Base;
using BrariTia.Entity;
using BrariTia.Entity.CusImport;
using BrariTia.Helper;
using BrariTia.Manage;
using System.IO;
using System.Data;
using System.Net.Http;
using BrariTia.Entity.Export;
using BrariTia.SubWin.Print;
using BrariTia.Services;

namespace BrariTia
{
    public partial class ScriptCallbackManager
    {
        //复制到临时目录
        public string CopyToLocalXls(string fileName, string strType)
        {
            // Copies the file into BaseDirectory\Import\Customers, posts the copy to the server's
            // upload page, and only when the reply's st flag is set reads the original file into a
            // DataTable. Any thrown exception or a server errormsg ends in success false with that
            // text. Because success depends only on strMsg, a message set by the spreadsheet read
            // after a good upload also gives success false while data is still filled.
            string strMsg = string.Empty;
            // Starts as an empty object so that data serializes as {} on every failure path.
            object returnObj = new object();
            try
            {
                //复制到指定的临时目录中
                string tempDir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Import", "Customers");
                // Creating the folder first keeps the copy from failing the first time this runs
                // on a machine.
                if (!System.IO.Directory.Exists(tempDir))
                {
                    System.IO.Directory.CreateDirectory(tempDir);
                }

                // Only the file name is kept, so files with the same name from different folders
                // map to the same local path.
                string localFileName = System.IO.Path.Combine(tempDir, System.IO.Path.GetFileName(fileName));

                Utils.CopyFile(fileName, localFileName, true);

                //上传
                string fileExtension = System.IO.Path.GetExtension(localFileName).Trim('.').ToLower();
                // The user id and strType are appended to the query string exactly as given,
                // without encoding.
                string url = Constant.Web2Url + "/App/Customers/CusImport/ClientUpload.aspx?uids=" + windowObj.userIdSec + "&strType=" + strType;

                byte[] fileBytes = System.IO.File.ReadAllBytes(localFileName);
                using MultipartFormDataContent content = new MultipartFormDataContent();
                // The part is sent as form field "file" under the fixed base name "temp", so the
                // server gets only the extension from the real name.
                content.Add(new ByteArrayContent(fileBytes), "file", "temp." + fileExtension);

                using HttpClient client = new HttpClient();
                // Waits synchronously on both the POST and the body read through .Result. A
                // network failure surfaces as an AggregateException, and the catch below reports
                // its message.
                string responseText = client.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result;
                client.Dispose();

                // The reply must be ResponseUrlInfo JSON carrying st, data and errormsg. A reply
                // that deserializes to null makes the st check throw, which the catch reports.
                ResponseUrlInfo responseInfo = JsonConvert.DeserializeObject<ResponseUrlInfo>(responseText);
                if (responseInfo.st)
                {
                    // Reads sheet 0 from the caller's original path, not from the local copy just
                    // made.
                    DataTable _dt = NPOIHelper.ReadExcelAsTableNPOI(fileName, 0, true, out strMsg);
                    // data from the server is treated as a path. localTempFileName2 keeps only its
                    // file name and stays empty when data is empty.
                    string localTempFileName = ConType.ToStr(responseInfo.data);
                    string localTempFileName2 = string.Empty;
                    if (!string.IsNullOrEmpty(localTempFileName))
                    {
                        localTempFileName2 = System.IO.Path.GetFileName(localTempFileName);
                    }

                    // These property names become the JSON keys the caller reads back.
                    returnObj = new
                    {
                        copyCusFileName = localFileName,
                        copyCusFileTempName = System.IO.Path.GetFileName(localFileName),
                        localTempFileName = localTempFileName,
                        localTempFileName2 = localTempFileName2,
                        dt = _dt
                    };
                }
                else
                {
                    strMsg = responseInfo.errormsg;
                }
            }
            catch (Exception ex)
            {
                strMsg = ex.Message;
            }

            return JsonConvert.SerializeObject(new
            {
                success = string.IsNullOrEmpty(strMsg),
                errorInfo = strMsg,
                data = returnObj
            });
        }

        //获取excel表格sheet列表
        public string[] GetExcelOfSheets(string fileName)
        {
            // Returns one JSON string per sheet with its index, name and row count. The workbook
            // class is chosen by extension: only "xls" uses HSSF, and every other extension,
            // including unknown ones, goes to XSSF.
            List<string> list = new List<string>();
            string fileExtension = System.IO.Path.GetExtension(fileName).Trim('.').ToLower();

            int count = 0;
            // FileShare.ReadWrite allows the file to be opened even while another process has it
            // open for writing.
            using (System.IO.FileStream fs = new System.IO.FileStream(fileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                if (fileExtension == "xls")
                {
                    HSSFWorkbook _hssfwk = new HSSFWorkbook(fs);
                    count = _hssfwk.NumberOfSheets;
                    for (int i = 0; i < count; i++)
                    {
                        ISheet _curSheet = _hssfwk.GetSheetAt(i);
                        string strMsg = string.Empty;
                        // Each sheet's row count comes from reading that sheet again by path
                        // through NPOIHelper. A workbook with n sheets is therefore parsed n more
                        // times besides this stream.
                        DataTable _dt = NPOIHelper.ReadExcelAsTableNPOI(fileName, i, false, out strMsg);
                        // Each entry looks like
                        // {"sheetIndex":0,"sheetName":"Sheet1","rowCount":12}.
                        list.Add(JsonConvert.SerializeObject(new { sheetIndex = i, sheetName = _hssfwk.GetSheetName(i), rowCount = _dt.Rows.Count }));
                    }
                }
                else
                {
                    //打开excel
                    XSSFWorkbook _xssfwk = new XSSFWorkbook(fs);
                    count = _xssfwk.NumberOfSheets;
                    for (int i = 0; i < count; i++)
                    {
                        ISheet _curSheet = _xssfwk.GetSheetAt(i);
                        string strMsg = string.Empty;
                        // Same per-sheet re-read as the xls branch, here for the XSSF workbook.
                        DataTable _dt = NPOIHelper.ReadExcelAsTableNPOI(fileName, i, false, out strMsg);
                        list.Add(JsonConvert.SerializeObject(new { sheetIndex = i, sheetName = _xssfwk.GetSheetName(i), rowCount = _dt.Rows.Count }));
                    }
                }
            }
            return list.ToArray();
        }

        //获取导入excel数据前50条，异步取
        public string GetImportData(string param)
        {
            // Resets the window's import state before loading, so rows, errors and the stop flag
            // from any earlier run are discarded. CusImportManage.GetImportData then fills the
            // rows and returns them together with two row indexes.
            string errorInfo = string.Empty;
            object returnObj = new object();
            try
            {
                // Uses the first PubWindow with a matching name. If several share the name, only
                // that first one is touched.
                PubWindow curPubWindow = ShowWindow.PubWindows.FirstOrDefault(x => x.Name == windowName);
                if (curPubWindow != null)
                {
                    curPubWindow.importInfo = new ImportInfo();
                    curPubWindow.importInfo.IsRunning = true;

                    // param must be ImportLogInfo JSON; malformed JSON throws and the message is
                    // reported.
                    ImportLogInfo importLogInfo = JsonConvert.DeserializeObject<ImportLogInfo>(param);
                    int rowIndexTwo = 0;
                    int rowIndexThree = 0;
                    // errorInfo comes back as an out value, so a message from the manager gives
                    // success false even when a list is also returned.
                    List<object> listData = new CusImportManage(windowObj, curPubWindow).GetImportData(importLogInfo, out rowIndexTwo, out rowIndexThree, out errorInfo);
                    returnObj = new
                    {
                        list = listData,
                        rowIndexTwo = rowIndexTwo,
                        rowIndexThree = rowIndexThree
                    };
                }
                else
                {
                    // Reported whenever no open window has this name. Every later method uses the
                    // same text for that case.
                    errorInfo = "页面已关闭";
                }
            }
            catch (Exception ex)
            {
                errorInfo = ex.Message;
            }

            return JsonConvert.SerializeObject(new
            {
                success = string.IsNullOrEmpty(errorInfo),
                errorInfo = errorInfo,
                data = returnObj
            });
        }

        public string StartImport()
        {
            // Only resets importInfo and marks it running without loading any rows. The reply has
            // no data key.
            string errorInfo = string.Empty;
            try
            {
                PubWindow curPubWindow = ShowWindow.PubWindows.FirstOrDefault(x => x.Name == windowName);
                if (curPubWindow != null)
                {
                    curPubWindow.importInfo = new ImportInfo();
                    curPubWindow.importInfo.IsRunning = true;
                }
                else
                {
                    errorInfo = "页面已关闭";
                }
            }
            catch (Exception ex)
            {
                errorInfo = ex.Message;
            }

            return JsonConvert.SerializeObject(new
            {
                success = string.IsNullOrEmpty(errorInfo),
                errorInfo = errorInfo
            });
        }

        /// <summary>
        /// Pages through ShowImportList by Primary_Order relative to order, assuming the values are
        /// stored in ascending order. Example with orders 1..200 and order 120: next returns
        /// 121..170, and previous returns 70..119.
        /// </summary>
        public string GetPageData(int order, bool next, bool onlyError)
        {
            string errorInfo = string.Empty;
            object returnObj = new object();
            try
            {
                PubWindow curPubWindow = ShowWindow.PubWindows.FirstOrDefault(x => x.Name == windowName);
                if (curPubWindow != null)
                {
                    //整理数据
                    List<JObject> list_jObjs = curPubWindow.importInfo.ShowImportList.Values.ToList();
                    if (onlyError)
                    {
                        // Filtering happens before paging, so with onlyError set the 50-row
                        // windows count only rows whose Primary_State is -1.
                        list_jObjs = list_jObjs.Where(x => ConType.ToInt32(x["Primary_State"]) == -1).ToList();
                    }
                    if (next)//下一页
                    {
                        // Takes the first 50 matching rows in stored order. Near the end fewer are
                        // returned, and past the end the list is empty.
                        list_jObjs = list_jObjs.Where(x => ConType.ToInt32(x["Primary_Order"]) > order).Take(50).ToList();
                        returnObj = new
                        {
                            list = list_jObjs
                        };
                    }
                    else//上一页
                    {
                        list_jObjs = list_jObjs.Where(x => ConType.ToInt32(x["Primary_Order"]) < order).ToList();
                        //超过50条时取最后50条
                        if (list_jObjs.Count() > 50)
                        {
                            // Keeps the 50 rows nearest to order; for example, 130 earlier rows
                            // give Skip(80), which keeps positions 81..130.
                            list_jObjs = list_jObjs.Skip(list_jObjs.Count() - 50).Take(50).ToList();
                        }
                        returnObj = new
                        {
                            list = list_jObjs
                        };
                    }
                }
                else
                {
                    errorInfo = "页面已关闭";
                }
            }
            catch (Exception ex)
            {
                errorInfo = ex.Message;
            }

            return JsonConvert.SerializeObject(new
            {
                success = string.IsNullOrEmpty(errorInfo),
                errorInfo = errorInfo,
                data = returnObj
            });
        }

        //获取经验数据集合
        public string GetExData(int lastExRowIndex)
        {
            // Polls import progress. A non-empty ImportError is returned at once as the error,
            // with no data. Otherwise the result has rows past lastExRowIndex (preExList), a
            // position reached so far (preExIndex), success and failure counts, and a window of
            // rows around lastExRowIndex.
            string errorInfo = string.Empty;
            object returnObj = new object();
            try
            {
                PubWindow curPubWindow = ShowWindow.PubWindows.FirstOrDefault(x => x.Name == windowName);
                if (curPubWindow != null)
                {
                    errorInfo = curPubWindow.importInfo.ImportError;
                    if (string.IsNullOrEmpty(errorInfo))
                    {
                        //记住读取经验前的总条数
                        int curCount = 0;
                        // curCount is the position of key lastExRowIndex in key order, or 0 when
                        // that key is absent. It anchors the returned row window.
                        if (curPubWindow.importInfo.ShowImportList.ContainsKey(lastExRowIndex))
                        {
                            curCount = curPubWindow.importInfo.ShowImportList.Keys.ToList().IndexOf(lastExRowIndex);
                        }

                        int successCount = 0;
                        int errorCount = 0;
                        int preExIndex = lastExRowIndex;
                        List<JObject> preExList = new List<JObject>();
                        preExList = curPubWindow.importInfo.ShowImportList.Values.Where(x => ConType.ToInt32(x["Primary_Order"]) > lastExRowIndex).ToList();
                        // A row with Primary_State 0 has not been processed yet; the first such
                        // row marks how far the import has got.
                        var _firstNoDeal = curPubWindow.importInfo.ShowImportList.Values.FirstOrDefault(x => ConType.ToInt32(x["Primary_State"]) == 0);
                        //如果全部处理完了
                        if (_firstNoDeal == null)
                        {
                            // Nothing is left at state 0, so every row counts toward the totals
                            // and preExList keeps all rows after lastExRowIndex.
                            preExIndex = curPubWindow.importInfo.ShowImportList.Count();
                        }
                        else
                        {
                            //当前行处理结果为0表示还在处理
                            if (preExList.Count == 0)
                            {
                                // No rows lie beyond lastExRowIndex, so preExIndex falls back to
                                // that order value itself, not to a list position.
                                preExIndex = lastExRowIndex;
                            }
                            else
                            {
                                //第一条不为0，表示处理过了，只是刚从写入到经验
                                if (ConType.ToInt32(preExList[0]["Primary_State"]) != 0)
                                {
                                    // The next row has already been processed, so only that one
                                    // row is returned.
                                    preExList = preExList.Take(1).ToList();
                                    lastExRowIndex++;
                                }
                                else
                                {
                                    preExList = new List<JObject>();
                                }
                                //当前显示到的索引
                                preExIndex = curPubWindow.importInfo.ShowImportList.Values.ToList().IndexOf(_firstNoDeal) + 1;
                            }

                        }
                        // Counts only the first preExIndex rows. With states [1,-1,1,0,0] and
                        // preExIndex 4 this gives successCount 2 and errorCount 1.
                        successCount = curPubWindow.importInfo.ShowImportList.Values.Take(preExIndex).Count(x => ConType.ToInt32(x["Primary_State"]) == 1);
                        errorCount = curPubWindow.importInfo.ShowImportList.Values.Take(preExIndex).Count(x => ConType.ToInt32(x["Primary_State"]) == -1);

                        returnObj = new
                        {
                            preExList = preExList,//静默的数据集合
                            preExIndex = preExIndex,//显示到第几个
                            successCount = successCount,//成功个数
                            errorCount = errorCount,//失败个数
                            list = curPubWindow.importInfo.ShowImportList.Values.Skip(curCount - 50 > 0 ? curCount - 50 : 0).Take(150).ToList()
                        };
                    }
                }
                else
                {
                    errorInfo = "页面已关闭";
                }
            }
            catch (Exception ex)
            {
                errorInfo = ex.Message;
            }

            return JsonConvert.SerializeObject(new
            {
                success = string.IsNullOrEmpty(errorInfo),
                errorInfo = errorInfo,
                data = returnObj
            });
        }

        //根据经验排序获取数据
        public string GetDataByEx(int rowIndex)
        {
            // Same lookup and ImportError check as GetExData, but returns only a window of up to
            // 100 rows that starts 50 positions before key rowIndex. For example, position 80
            // gives rows 30..129, and a missing key starts at 0.
            string errorInfo = string.Empty;
            object returnObj = new object();
            try
            {
                PubWindow curPubWindow = ShowWindow.PubWindows.FirstOrDefault(x => x.Name == windowName);
                if (curPubWindow != null)
                {
                    errorInfo = curPubWindow.importInfo.ImportError;
                    if (string.IsNullOrEmpty(errorInfo))
                    {
                        //记住读取经验前的总条数
                        int curCount = 0;
                        if (curPubWindow.importInfo.ShowImportList.ContainsKey(rowIndex))
                        {
                            curCount = curPubWindow.importInfo.ShowImportList.Keys.ToList().IndexOf(rowIndex);
                        }
                        returnObj = new
                        {
                            list = curPubWindow.importInfo.ShowImportList.Values.Skip(curCount - 50 > 0 ? curCount - 50 : 0).Take(100).ToList()
                        };
                    }
                }
                else
                {
                    errorInfo = "页面已关闭";
                }
            }
            catch (Exception ex)
            {
                errorInfo = ex.Message;
            }

            return JsonConvert.SerializeObject(new
            {
                success = string.IsNullOrEmpty(errorInfo),
                errorInfo = errorInfo,
                data = returnObj
            });
        }

        //获取经验简单数据
        public string GetExDataSimple(int order)
        {
            // Returns the row keyed by order as model, or null when that key is absent. It also
            // shows a three-second success or error message when the row's state is 1 or -1; state
            // 0 shows nothing. ImportError is copied into errorInfo but data is still built, so a
            // set error gives success false alongside data.
            string errorInfo = string.Empty;
            object returnObj = new object();
            try
            {
                PubWindow curPubWindow = ShowWindow.PubWindows.FirstOrDefault(x => x.Name == windowName);
                if (curPubWindow != null)
                {
                    errorInfo = curPubWindow.importInfo.ImportError;
                    JObject jObj = null;
                    if (curPubWindow.importInfo.ShowImportList.ContainsKey(order))
                    {
                        jObj = curPubWindow.importInfo.ShowImportList[order];
                        if (ConType.ToInt32(jObj["Primary_State"]) == 1)//显示成功
                        {
                            MessageHelper.ShowSuccessInfo("", 3000);
                        }
                        if (ConType.ToInt32(jObj["Primary_State"]) == -1)//显示失败
                        {
                            MessageHelper.ShowErrorInfo("", 3000);
                        }
                    }
                    returnObj = new
                    {
                        model = jObj,
                        successCount = curPubWindow.importInfo.ShowImportList.Values.Count(x => ConType.ToInt32(x["Primary_State"]) == 1),
                        errorCount = curPubWindow.importInfo.ShowImportList.Values.Count(x => ConType.ToInt32(x["Primary_State"]) == -1)
                    };
                }
                else
                {
                    errorInfo = "页面已关闭";
                }
            }
            catch (Exception ex)
            {
                errorInfo = ex.Message;
            }

            return JsonConvert.SerializeObject(new
            {
                success = string.IsNullOrEmpty(errorInfo),
                errorInfo = errorInfo,
                data = returnObj
            });
        }

        public string DownLoadLog()
        {
            // Shows the folder picker before the window lookup. The log is read from
            // BaseDirectory\Import\Customers\Log under importInfo.ImportLogFileName; a null name
            // makes Path.Combine throw, and the catch reports it.
            string errorInfo = string.Empty;
            object returnObj = new object();
            try
            {
                System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
                System.Windows.Forms.DialogResult dr = fbd.ShowDialog();
                string dir = fbd.SelectedPath;
                PubWindow curPubWindow = ShowWindow.PubWindows.FirstOrDefault(x => x.Name == windowName);
                if (curPubWindow != null)
                {
                    string curFileName = System.IO.Path.Combine(new string[] { AppDomain.CurrentDomain.BaseDirectory, "Import", "Customers", "Log", curPubWindow.importInfo.ImportLogFileName });
                    // A cancelled dialog or an empty path does nothing and still reports success
                    // true.
                    if (dr != System.Windows.Forms.DialogResult.OK || string.IsNullOrEmpty(dir))
                    {
                    }
                    else if (System.IO.File.Exists(curFileName))
                    {
                        string newFile = System.IO.Path.Combine(dir, curPubWindow.importInfo.ImportLogFileName);
                        // The path returned by CopyFile, not the one built above, is the one
                        // passed on to be opened.
                        newFile = Utils.CopyFile(curFileName, newFile, false);
                        PubManage.OpenInBrowers(newFile);
                    }
                    else
                    {
                        // Reported when the log file is missing from the Log folder.
                        errorInfo = "错误日志不存在或已被删除";
                    }
                }
                else
                {
                    errorInfo = "页面已关闭";
                }
            }
            catch (Exception ex)
            {
                errorInfo = ex.Message;
            }

            return JsonConvert.SerializeObject(new
            {
                success = string.IsNullOrEmpty(errorInfo),
                errorInfo = errorInfo,
                data = returnObj
            });
        }

        public string ReImport(string objJson)
        {
            // objJson must parse as a JObject, which is handed to CusImportManage.ReImport. A
            // parse error or any exception from the manager becomes errorInfo.
            string errorInfo = string.Empty;
            try
            {
                PubWindow curPubWindow = ShowWindow.PubWindows.FirstOrDefault(x => x.Name == windowName);
                if (curPubWindow != null)
                {
                    JObject jObj = JsonConvert.DeserializeObject<JObject>(objJson);
                    new CusImportManage(windowObj, curPubWindow).ReImport(jObj);
                }
                else
                {
                    errorInfo = "页面已关闭";
                }
            }
            catch (Exception ex)
            {
                errorInfo = ex.Message;
            }

            return JsonConvert.SerializeObject(new
            {
                success = string.IsNullOrEmpty(errorInfo),
                errorInfo = errorInfo
            });
        }

        public void StopImport()
        {
            // Sets IsStop only while IsRunning is true. It returns nothing, so a missing window or
            // an idle import gives the caller no feedback.
            PubWindow curPubWindow = ShowWindow.PubWindows.FirstOrDefault(x => x.Name == windowName);
            if (curPubWindow != null)
            {
                if (curPubWindow.importInfo.IsRunning)//在处理中才需要停止
                {
                    MessageHelper.ShowWarningInfo("", 3000);
                    curPubWindow.importInfo.IsStop = true;
                }
            }
        }

        public string StartExport(string nodeJson)
        {
            // Hands nodeJson to ExportManage.StartExport. The reply is built by
            // Utils.ResponseUrlStr from errorInfo and an empty data object.
            string errorInfo = string.Empty;
            object returnObj = new object();
            try
            {
                PubWindow curPubWindow = ShowWindow.PubWindows.FirstOrDefault(x => x.Name == windowName);
                if (curPubWindow != null)
                {
                    new ExportManage(windowObj, curPubWindow).StartExport(nodeJson);
                }
                else
                {
                    errorInfo = "页面已关闭";
                }
            }
            catch (Exception ex)
            {
                errorInfo = ex.Message;
            }

            return Utils.ResponseUrlStr(errorInfo, returnObj);
        }

        public string GetExportData(int rowIndex)
        {
            // Feeds export rows incrementally: the caller passes back curRowIndex each time. While
            // running, at most one row is returned; once finished, all rows from rowIndex on are
            // returned.
            string errorInfo = string.Empty;
            object returnObj = new object();
            try
            {
                PubWindow curPubWindow = ShowWindow.PubWindows.FirstOrDefault(x => x.Name == windowName);
                if (curPubWindow != null)
                {
                    errorInfo = curPubWindow.exportInfo.ExportError;
                    if (string.IsNullOrEmpty(errorInfo))
                    {
                        List<JObject> list = new List<JObject>();
                        // Counts as finished only when not running and totalCount > 0, so an
                        // export that stopped with totalCount 0 keeps taking the one-row branch.
                        if (!curPubWindow.exportInfo.IsRunning && curPubWindow.exportInfo.totalCount > 0)//导出完成了
                        {
                            list.AddRange(curPubWindow.exportInfo.DataList.Skip(rowIndex));
                            // Example: 10 rows with rowIndex 4 returns rows 4..9 and sets
                            // curRowIndex to 10. A rowIndex already past the end returns an empty
                            // list.
                            rowIndex = curPubWindow.exportInfo.DataList.Count;
                        }
                        else if (curPubWindow.exportInfo.DataList.Count > rowIndex)
                        {
                            // Example while running: 10 rows with rowIndex 4 returns row 4 and
                            // sets curRowIndex to 5. When rowIndex reaches the count, nothing is
                            // added and the index stays put.
                            list.Add(curPubWindow.exportInfo.DataList[rowIndex]);
                            rowIndex++;
                        }
                        returnObj = new
                        {
                            list = list,
                            tableList = curPubWindow.exportInfo.ColumnList.ToArray().ToList(),
                            sumCount = curPubWindow.exportInfo.IDList.Count,
                            over = !curPubWindow.exportInfo.IsRunning && curPubWindow.exportInfo.totalCount > 0,
                            curRowIndex = rowIndex
                        };
                    }
                }
                else
                {
                    errorInfo = "页面已关闭";
                }
            }
            catch (Exception ex)
            {
                errorInfo = ex.Message;
            }

            return Utils.ResponseUrlStr(errorInfo, returnObj);
        }

        public string DownLoadExportFile()
        {
            // Unlike DownLoadLog, the window is looked up before the folder picker. A cancelled
            // picker returns success with no action.
            string errorInfo = string.Empty;
            object returnObj = new object();
            try
            {
                PubWindow curPubWindow = ShowWindow.PubWindows.FirstOrDefault(x => x.Name == windowName);
                if (curPubWindow != null)
                {
                    System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
                    System.Windows.Forms.DialogResult dr = fbd.ShowDialog();
                    string dir = fbd.SelectedPath;
                    if (dr == System.Windows.Forms.DialogResult.OK && !string.IsNullOrEmpty(dir))
                    {
                        string curFileName = curPubWindow.exportInfo.ExportFileName;

                        // Covers both an export that never set a file name and one whose file has
                        // since been removed.
                        if (string.IsNullOrEmpty(curFileName) || !System.IO.File.Exists(curFileName))
                        {
                            errorInfo = "导出文件不存在，请重新导出";
                        }
                        else
                        {
                            // The copy is named viewName-yyyyMMddHHmmssfff.xlsx. The millisecond
                            // stamp gives repeated downloads of the same view distinct names.
                            Utils.CopyFile(curFileName, System.IO.Path.Combine(dir, curPubWindow.exportInfo.viewName + "-" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".xlsx"), true);
                            // Opens Explorer on the chosen folder rather than on the file.
                            System.Diagnostics.Process.Start("explorer.exe", dir);
                        }
                    }
                }
                else
                {
                    errorInfo = "页面已关闭";
                }
            }
            catch (Exception ex)
            {
                errorInfo = ex.Message;
            }

            return Utils.ResponseUrlStr(errorInfo, returnObj);
        }

        public void StopExport()
        {
            // Same guard as StopImport, applied to exportInfo.
            PubWindow curPubWindow = ShowWindow.PubWindows.FirstOrDefault(x => x.Name == windowName);
            if (curPubWindow != null)
            {
                if (curPubWindow.exportInfo.IsRunning)//在处理中才需要停止
                {
                    MessageHelper.ShowWarningInfo("", 3000);
                    curPubWindow.exportInfo.IsStop = true;
                }
            }
        }
        
        //js打印时获取内容
        public string[] GetJsContent(string js, string origin)
        {
            // Passes both arguments straight to JsHelper.GetJsContent.
            return JsHelper.GetJsContent(js, origin);
        }

        #region 打印

        public void OpenPrintListWindow()
        {
            // A single print list window is kept in ShowWindow.PrintListWindow and created only on
            // first use. Later calls reposition, show and activate that same instance.
            if (ShowWindow.PrintListWindow == null)
            {
                ShowWindow.PrintListWindow = new PrintListWindow();
            }

            ShowWindow.PrintListWindow.SetPosition();
            ShowWindow.PrintListWindow.Show();
            ShowWindow.PrintListWindow.Activate();
        }

        public string GetPrintListData(int newPageIndex)
        {
            // Always reports success true. An exception thrown by PrintHelper reaches the caller
            // instead of being wrapped in the envelope.
            var returnObj = PrintHelper.getInstance(ShowWindow.MainWindow).GetPrintListData(newPageIndex);
            return JsonConvert.SerializeObject(new
            {
                success = true,
                errorInfo = "",
                data = returnObj
            });
        }

        /// <summary>
        /// 加入打印队列：printInfoJson 为 PrintInfo 的 json，记在当前公司、用户下
        /// </summary>
        public void AddPrintInfo(string printInfoJson)
        {
            PrintInfo model = JsonConvert.DeserializeObject<PrintInfo>(printInfoJson);
            // A null company or user id is stored as 0, so entries added without those ids are
            // grouped under 0.
            model.CompanyID = ShowWindow.MainWindow.companyId ?? 0;
            model.UserID = ShowWindow.MainWindow.userId ?? 0;
            PrintService.AddPrintInfo(model);
        }

        public void UpdatePrintStatus(int printListID, int printStatus, string failReason)
        {
            // The int is cast straight to PrintStatusEnum; a value outside the defined members
            // passes through unchanged.
            PrintService.UpdatePrintStatus(printListID, (PrintStatusEnum)printStatus, failReason);
        }

        public void ClearPrintList()
        {
            // Clear, pause and continue all act on the queue of the current company and user,
            // using 0 for either when it is null.
            PrintService.ClearPrintList(ShowWindow.MainWindow.companyId ?? 0, ShowWindow.MainWindow.userId ?? 0);
        }

        public void PausePrintList()
        {
            PrintService.PausePrintList(ShowWindow.MainWindow.companyId ?? 0, ShowWindow.MainWindow.userId ?? 0);
        }

        public void ContinuePrintList()
        {
            PrintService.ContinuePrintList(ShowWindow.MainWindow.companyId ?? 0, ShowWindow.MainWindow.userId ?? 0);
        }

        public int GetPrintPreCount(int curPrintListID)
        {
            // Returns the value PrintService computes for curPrintListID within the current
            // company and user's queue.
            return PrintService.GetPrintPreCount(ShowWindow.MainWindow.companyId ?? 0, ShowWindow.MainWindow.userId ?? 0, curPrintListID);
        }

        public void ClosePrintListWindow()
        {
            // Does nothing when the window was never created; the field still holds the instance
            // after Close.
            if (ShowWindow.PrintListWindow != null)
            {
                ShowWindow.PrintListWindow.Close();
            }
        }

        #endregion
    }
}
