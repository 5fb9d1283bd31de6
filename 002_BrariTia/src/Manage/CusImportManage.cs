/*
 * Runs a customer import from an Excel sheet. GetImportData marks the server log as started,
 * fetches the field mapping, reads the sheet into a table keyed by each relation's Source, merges
 * rows into customer objects with nested linkMans, and returns grid column descriptors. It then
 * starts StartHandleData in the background, which validates required and duplicate cells, loads
 * list options and column limits, and hands off to StartUpload, where the Handle* methods convert
 * each object and five worker tasks post batches of ten. State lives in pubWindow.importInfo:
 * ShowImportList feeds the grid, while ImportList is a JSON copy that gets converted and posted,
 * with only error text and state copied back. CreateImportLog writes the failed rows to a new
 * .xls, EndImport reports the final status with that file, and SendMsg or SendMsgSimple sends the
 * collected results; ReImport repeats the pipeline for one edited object.
 */
using BrariTia.Base;
using BrariTia.Entity;
using BrariTia.Entity.CusImport;
using BrariTia.Helper;
using BrariTia.Manage.Import;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace BrariTia.Manage
{
    /// <summary>
    /// Server calls read window.userIdSec, and the pipeline steps read or write
    /// pubWindow.importInfo instead of passing state to each other, so the order of calls matters
    /// more than the parameters.
    /// </summary>
    public class CusImportManage
    {

        /// <summary>
        /// Name of the per-row error text, used both as a DataTable column and as a JObject key. An
        /// empty value means the row has no error so far, and the conversion and import steps test
        /// exactly that.
        /// </summary>
        private static readonly string errorMsgField = "Primary_ErrorMsg";
        /// <summary>
        /// Header text of a sheet column that GetDataTable drops before building the data table, so
        /// such a column never becomes import data.
        /// </summary>
        public static readonly string errorMsgFieldText = "导入失败日志";
        /// <summary>
        /// Key holding the 1-based sheet row order. GetDataTable assigns it, AssemblyCustomerData
        /// uses the same number as the dictionary key, and CreateImportLog reads sheet row N for
        /// order N.
        /// </summary>
        private static readonly string primaryOrder = "Primary_Order";
        /// <summary>
        /// Key for the import state of a customer object. AssemblyCustomerData writes "0" for a
        /// clean row and "-1" for a row with errors, the import steps set 1 on success and -1 on
        /// failure, and ReImport resets it to 0; ImportList posts only objects in state 0.
        /// </summary>
        private static readonly string primaryState = "Primary_State";
        /// <summary>
        /// Tag of the action column in the grid descriptors built by GetImportData.
        /// </summary>
        private static readonly string primaryAction = "Primary_Action";
        /// <summary>
        /// Set to false on each customer object that AssemblyCustomerData creates.
        /// </summary>
        private static readonly string primaryIsEdit = "Primary_IsEdit";

        /// <summary>
        /// Static, so it is shared by every instance. It guards the batch cursor in StartUpload and
        /// the merge of server results into the shared dic in ImportList.
        /// </summary>
        private static object importLock = new object();


        /// <summary>
        /// Source of userIdSec, the uids value sent on most server calls.
        /// </summary>
        private MainWindow window;
        /// <summary>
        /// Owner of importInfo, the state shared by all steps: model, relation table and list,
        /// ShowImportList and ImportList, handleData, listItemDic, IsRunning, IsStop and the error
        /// text.
        /// </summary>
        private PubWindow pubWindow;
        public CusImportManage(MainWindow _window, PubWindow _pubWindow)
        {
            this.window = _window;
            this.pubWindow = _pubWindow;


        }


        /// <summary>
        /// Runs the synchronous part of an import and returns the grid column descriptors: two
        /// fixed columns for status and action, then one per relation row with SourceReal as Tag,
        /// TargetName as Header and the CusType number as Width. excelDataCount is the sheet row
        /// count and mergeCount is the number of customer objects after same-name rows are merged,
        /// so 10 rows with two merges give 10 and 8. When StartImport, GetRelationField or
        /// GetDataTable fails, or anything throws, the error goes to model.ErrorMsg, the log is
        /// closed with status -1, and the columns built so far are returned.
        /// </summary>
        public List<object> GetImportData(ImportLogInfo model, out int excelDataCount, out int mergeCount, out string errormsg)
        {
            errormsg = string.Empty;
            excelDataCount = 0;
            mergeCount = 0;
            List<object> users = new List<object>();
            try
            {
                // Both values must be set before any EndImport call, because EndImport reads the
                // model from importInfo rather than from its arguments.
                pubWindow.importInfo.ImportError = errormsg;
                pubWindow.importInfo.model = model;

                // Marks the server log as running (status 1). A failure here ends the import
                // before the file is read.
                StartImport(model, out errormsg);
                if (!string.IsNullOrEmpty(errormsg))
                {
                    model.ErrorMsg = errormsg;
                    pubWindow.importInfo.IsRunning = false;
                    EndImport(string.Empty, false, out _, -1);
                    return users;
                }

                // ParamJson carries the import options that later steps read from
                // importInfo.importCustomersInfo, such as CusType, UserType and CusUserID.
                ImportCustomersInfo importCustomersInfo = JsonConvert.DeserializeObject<ImportCustomersInfo>(model.ParamJson);
                pubWindow.importInfo.importCustomersInfo = importCustomersInfo;
                DataTable relationFieldDt = GetRelationField(model, importCustomersInfo, out errormsg);
                if (!string.IsNullOrEmpty(errormsg))
                {
                    model.ErrorMsg = errormsg;
                    pubWindow.importInfo.IsRunning = false;
                    EndImport(string.Empty, false, out _, -1);
                    return users;
                }
                pubWindow.importInfo.relationFieldDt = relationFieldDt;
                users.Add(new { Tag = errorMsgField, Header = "状态", Width = 0 });
                users.Add(new { Tag = primaryAction, Header = "操作", Width = 0 });
                foreach (DataRow dr in relationFieldDt.Rows)
                {
                    string Tag = ConType.ToStr(dr["SourceReal"]);
                    string Header = ConType.ToStr(dr["TargetName"]);
                    int Width = ConType.ToInt32(dr["CusType"]);
                    users.Add(new { Tag = Tag, Header = Header, Width = Width });
                }
                DataTable old;
                DataTable dataDt = GetDataTable(model, relationFieldDt, out old, out errormsg);
                if (!string.IsNullOrEmpty(errormsg))
                {
                    model.ErrorMsg = errormsg;
                    pubWindow.importInfo.IsRunning = false;
                    EndImport(string.Empty, false, out _, -1);
                    return users;
                }
                // Counts sheet rows before any merging.
                excelDataCount = dataDt.Rows.Count;

                DataView userDv;
                // Fetches the user field settings. AssemblyCustomerData reads the CusName IsRepeat
                // flag from them to decide whether same-name rows are merged.
                GetDataView(out userDv, out errormsg);


                // Built before validation runs. Validation messages are attached to the entries
                // afterwards through SetErrorRowMsg.
                pubWindow.importInfo.ShowImportList = AssemblyCustomerData(dataDt, relationFieldDt, importCustomersInfo, model, userDv);

                // ImportList gets a JSON round-trip copy of each ShowImportList entry, so the two
                // hold separate objects. Handle* conversions change only ImportList, which is what
                // gets posted, while ShowImportList keeps the sheet text for display and receives
                // only error text and state copied back.
                pubWindow.importInfo.ImportList = new Dictionary<int, JObject>();
                foreach (var importItem in pubWindow.importInfo.ShowImportList.Keys)
                {
                    pubWindow.importInfo.ImportList.Add(importItem, JsonConvert.DeserializeObject<JObject>(JsonConvert.SerializeObject(pubWindow.importInfo.ShowImportList[importItem])));
                }
                mergeCount = pubWindow.importInfo.ImportList.Count;

                // Called without awaiting, so this method returns while validation and upload
                // continue on the thread pool. The call has to come after ImportList is filled,
                // because the validators write their messages into ImportList entries.
                StartHandleData(model, relationFieldDt, dataDt, importCustomersInfo);

            }
            catch (Exception ex)
            {
                errormsg = ex.Message;
                Utils.WriteLog(ex.ToString());
                model.ErrorMsg = errormsg;
                pubWindow.importInfo.IsRunning = false;
                EndImport(string.Empty, false, out _, -1);
            }

            return users;
        }



        /// <summary>
        /// Background stage run on a pool thread. It asks the server whether duplicate checks
        /// apply, validates required and duplicate cells of dataDt, loads list options and column
        /// metadata, and then starts StartUpload. Errors are stored in importInfo.ImportError and
        /// model.ErrorMsg and close the log with status -1.
        /// </summary>
        public async void StartHandleData(ImportLogInfo model, DataTable relationFieldDt, DataTable dataDt, ImportCustomersInfo importCustomersInfo)
        {
            await Task.Run(() =>
            {
                string errormsg = string.Empty;
                try
                {
                    bool isValidateMustMore = IsNeedValidateMustMore(importCustomersInfo.CusUserID, out errormsg);
                    if (!string.IsNullOrEmpty(errormsg))
                    {
                        pubWindow.importInfo.ImportError = errormsg;
                        model.ErrorMsg = errormsg;
                        pubWindow.importInfo.IsRunning = false;
                        EndImport(string.Empty, false, out errormsg, -1);
                        return;
                    }
                    // relationFieldList must exist before GetData and HandleData run, because both
                    // filter on it.
                    pubWindow.importInfo.relationFieldList = DataTableHelper.ToList<ImportRelationInfo>(relationFieldDt);
                    DataRow[] mustRows;
                    // The required-field and duplicate checks route their messages through
                    // SetErrorRowMsg into the matching ImportList customer entries.
                    ValidateMust(dataDt, relationFieldDt, out mustRows);

                    DataRow[] repeatRows;
                    // Duplicate checks take effect only when the server answered true above.
                    ValidateRepeat(dataDt, relationFieldDt, importCustomersInfo, isValidateMustMore, out repeatRows);
                    // Loads handleData, which the Handle* methods read for list options, column
                    // max lengths and address codes. It must succeed before StartUpload.
                    GetData(out errormsg);
                    if (!string.IsNullOrEmpty(errormsg))
                    {
                        pubWindow.importInfo.ImportError = errormsg;
                        model.ErrorMsg = errormsg;
                        pubWindow.importInfo.IsRunning = false;
                        EndImport(string.Empty, false, out errormsg, -1);
                        return;
                    }

                    // StartUpload is also async void, so this task finishes as soon as it has been
                    // started.
                    StartUpload(model, importCustomersInfo, relationFieldDt);

                }
                catch (Exception ex)
                {
                    errormsg = ex.ToString();
                    Utils.WriteLog(errormsg);
                    model.ErrorMsg = errormsg;
                    pubWindow.importInfo.IsRunning = false;
                    EndImport(string.Empty, false, out errormsg, -1);

                    pubWindow.importInfo.ImportError = ex.Message;

                }
            });
        }



        /// <summary>
        /// Converts each ImportList object, then uploads them with five worker tasks that each
        /// claim batches of ten under importLock and post them through ImportList. The calling task
        /// polls once per second until every worker has flagged itself done. It then either reports
        /// a cancel, or writes the error log, closes the server log with status 2 and sends the
        /// result message built from the merged dic.
        /// </summary>
        public async void StartUpload(ImportLogInfo model, ImportCustomersInfo importCustomersInfo, DataTable relationFieldDt)
        {
            await Task.Run(() =>
            {
                string errormsg = string.Empty;
                try
                {
                    Dictionary<int, List<CustomersInfo>> dic = new Dictionary<int, List<CustomersInfo>>();
                    // Batch size each worker claims per step.
                    int count = 10;


                    //处理数据
                    foreach (JObject item in pubWindow.importInfo.ImportList.Values)
                    {
                        // Customer fields are the relations whose CusType is not 3, and linkman
                        // fields are those with CusType 3. Each linkman's messages are appended to
                        // its customer, so a bad contact fails the whole customer. This pass runs
                        // on one thread, so option tables are changed here before any worker
                        // starts.
                        HandleData(item, item, (from x in pubWindow.importInfo.relationFieldList where x.CusType != 3 select x).ToList());
                        foreach (JObject linkman in item["linkMans"])
                        {
                            HandleData(linkman, item, (from x in pubWindow.importInfo.relationFieldList where x.CusType == 3 select x).ToList());
                            // The texts are concatenated without a separator.
                            item[errorMsgField] = ConType.ToStr(item[errorMsgField]) + ConType.ToStr(linkman[errorMsgField]);
                        }

                    }

                    // import_i is the shared cursor into ImportList.Values. taskDic holds one
                    // done-flag per worker and is polled below.
                    int import_i = 0;
                    int importTaskLength = 5;
                    Dictionary<int, bool> taskDic = new Dictionary<int, bool>();
                    for (int i = 0; i < importTaskLength; i++)
                    {
                        taskDic.Add(i, false);
                    }
                    bool isCancel = false;
                    for (int i = 0; i < importTaskLength; i++)
                    {
                        // Copies the loop variable so each worker sets its own flag.
                        int tempj = i;
                        Task.Run(() =>
                        {
                            // Each pass claims the next ten positions. With 23 objects the claims
                            // start at 0, 10 and 20, and the last one takes three objects.
                            while (import_i < pubWindow.importInfo.ImportList.Count)
                            {
                                // IsStop is checked once per batch, so a stop takes effect only
                                // after batches already in flight have finished.
                                if (pubWindow.importInfo.IsStop)
                                {
                                    isCancel = true;
                                    break;
                                }
                                int skip = 0;
                                List<JObject> importitems = new List<JObject>();
                                // Reading, advancing and slicing the cursor happen under the lock,
                                // so no two workers get the same positions.
                                lock (importLock)
                                {
                                    skip = import_i;
                                    import_i += count;
                                    importitems = pubWindow.importInfo.ImportList.Values.Skip(skip).Take(count).ToList();
                                }
                                // All workers pass the same dic; ImportList merges into it under
                                // importLock.
                                ImportList(importitems, ref dic);
                            }

                            // Set after the loop ends, whether it ran out of items or stopped on
                            // IsStop.
                            taskDic[tempj] = true;

                        });
                    }
                    while (taskDic.Values.ToList().Any(x => x == false))//直到所有线程处理完
                    {
                        System.Threading.Thread.Sleep(1000);
                    }
                    // isCancel is set by any worker that saw IsStop. The log is then closed with
                    // status -1 and no error file is written.
                    if (isCancel)
                    {
                        pubWindow.importInfo.model.ErrorMsg = "客户取消导入";
                        EndImport("", false, out errormsg, -1);
                        MessageHelper.ShowSuccessInfo("", 3000);
                    }
                    else
                    {
                        MessageHelper.ShowSuccessInfo("导入完成，正在生成导入日志。", 0);
                        int excelErrorCount;
                        int dataSuccessCount;
                        // Writes the failed rows to a new workbook and sets model.TotalCount and
                        // SuccessCount, which EndImport then sends with status 2.
                        string file = CreateImportLog(out excelErrorCount, out dataSuccessCount);
                        EndImport(file, false, out errormsg, 2);
                        if (!string.IsNullOrEmpty(errormsg))
                        {
                            MessageHelper.ShowErrorInfo(errormsg, 3000);
                        }
                        MessageHelper.ShowSuccessInfo("", 3000);
                        // Passes the number of successful customers and of failed sheet rows,
                        // together with the records merged from all batches.
                        SendMsg(model, dataSuccessCount, excelErrorCount, dic, out errormsg);
                        if (!string.IsNullOrEmpty(errormsg))
                        {
                            MessageHelper.ShowErrorInfo("发送消息失败：" + errormsg, 3000);
                        }
                    }

                    pubWindow.importInfo.IsRunning = false;
                }
                catch (Exception ex)
                {
                    errormsg = ex.ToString();
                    model.ErrorMsg = errormsg;
                    EndImport(string.Empty, false, out errormsg, -1);
                    MessageHelper.ShowErrorInfo(ex.Message, 3000);
                    Utils.WriteLog(errormsg);
                    pubWindow.importInfo.IsRunning = false;
                }

            });
        }


        /// <summary>
        /// Fetches the field mapping for the creator, company, customer type and relation, and
        /// turns it into a DataTable. The class reads its Source, SourceReal, SourceText,
        /// TargetName, CusType, SourceIsMust and SourceIsRepeat columns directly, and DataType
        /// through relationFieldList. On failure errormsg is set and an empty table is returned.
        /// </summary>
        DataTable GetRelationField(ImportLogInfo model, ImportCustomersInfo importCustomersInfo, out string errormsg)
        {
            DataTable relationFieldDt = new DataTable();
            errormsg = string.Empty;
            try
            {
                ResponseUrlInfo urlInfo = JsonConvert.DeserializeObject<ResponseUrlInfo>(Utils.Get($"{Constant.Web2Url}/Api/NewClient/Import/GetRelationField.aspx?createuserid={model.CreateUserID}&companyid={model.CompanyID}&custype={importCustomersInfo.CusType}&relation={model.Relation}"));
                if (urlInfo.st)
                {
                    relationFieldDt = JsonHelpers.JsonToDataTable(JsonConvert.SerializeObject(urlInfo.data));
                }
                else
                {
                    errormsg = urlInfo.errormsg;
                }
            }
            catch (Exception ex)
            {
                errormsg = ex.ToString();
            }
            return relationFieldDt;
        }

        /// <summary>
        /// Reads the chosen sheet and rebuilds it as a string table with one column per distinct
        /// relation Source, copying each cell from the sheet column whose header equals the
        /// relation's TargetName. Each row gets its 1-based position as the order and an empty
        /// error message, so the third data row becomes order 3. Returns null with errormsg set
        /// when the file cannot be read; oldDataTable is the sheet as read, plus the two extra
        /// columns.
        /// </summary>
        DataTable GetDataTable(ImportLogInfo model, DataTable relationFieldDt, out DataTable oldDataTable, out string errormsg)
        {
            errormsg = string.Empty;
            string filepath = model.FileName;
            // SheetNo selects the sheet. A read error returns before any column work.
            oldDataTable = NPOIHelper.ReadExcelAsTableNPOI(filepath, model.SheetNo, false, out errormsg);
            if (!string.IsNullOrEmpty(errormsg))
            {
                return null;
            }

            // Removes the column headed with errorMsgFieldText so its contents are not treated as
            // data.
            if (oldDataTable.Columns.Contains(errorMsgFieldText))
            {
                oldDataTable.Columns.Remove(errorMsgFieldText);
            }
            if (!oldDataTable.Columns.Contains(errorMsgField))
            {
                // Both columns are inserted at ordinal 0, the order column last, so the order ends
                // up first and the error second.
                oldDataTable.Columns.Add(errorMsgField, typeof(string)).SetOrdinal(0);
            }
            if (!oldDataTable.Columns.Contains(primaryOrder))
            {
                oldDataTable.Columns.Add(primaryOrder, typeof(int)).SetOrdinal(0);
            }

            DataTable newDataTable = new DataTable();
            newDataTable.Columns.Add(primaryOrder, typeof(int));
            newDataTable.Columns.Add(errorMsgField, typeof(string));
            foreach (DataRow dr in relationFieldDt.Rows)
            {
                string Source = ConType.ToStr(dr["Source"]);
                // Two relations that share a Source map to one column, and in the copy below the
                // later relation overwrites the earlier one.
                if (!newDataTable.Columns.Contains(Source))
                {
                    newDataTable.Columns.Add(Source, typeof(string));
                }
            }
            for (int i = 0; i < oldDataTable.Rows.Count; i++)
            {
                DataRow olddr = oldDataTable.Rows[i];
                // The order is 1-based: the first data row gets 1.
                olddr[primaryOrder] = i + 1;
                olddr[errorMsgField] = string.Empty;

                DataRow newdr = newDataTable.NewRow();
                newdr[primaryOrder] = ConType.ToInt32(olddr[primaryOrder]);
                newdr[errorMsgField] = ConType.ToStr(olddr[errorMsgField]);
                foreach (DataRow dr in relationFieldDt.Rows)
                {
                    // A relation whose TargetName is not a sheet header leaves its column unset in
                    // every row.
                    if (oldDataTable.Columns.Contains(dr["TargetName"].ToString()))
                    {
                        newdr[dr["Source"].ToString()] = ConType.ToStr(olddr[dr["TargetName"].ToString()]);
                    }
                }
                newDataTable.Rows.Add(newdr);
            }
            return newDataTable;
        }

        /// <summary>
        /// For each relation flagged SourceIsMust = 1, selects the rows whose Source cell is the
        /// empty string and records a required-field message on each. The brackets in the filter
        /// allow Source names that contain spaces or symbols.
        /// </summary>
        void ValidateMust(DataTable dataDt, DataTable relationFieldDt, out DataRow[] mustRows)
        {
            mustRows = relationFieldDt.Select("SourceIsMust = 1");
            if (mustRows.Length > 0)
            {
                foreach (DataRow dr in mustRows)
                {
                    DataRow[] temprows = dataDt.Select($"[{dr["Source"]}]=''");
                    if (temprows.Length > 0)
                    {
                        SetErrorRowListMsg(temprows, dr["SourceText"].ToString(), dr["TargetName"].ToString(), "为必填项");
                    }
                }
            }
        }
        /// <summary>
        /// Flags cells that repeat within the sheet for relations marked SourceIsRepeat = 1, but
        /// only when isValidateMustMore is true. For customer type 1 the CusName column is left
        /// out, because same-name rows are merged into one customer instead. Every row of a group
        /// with two or more equal non-empty values is flagged, the first one included: rows 2 and 5
        /// holding the same phone both get the message.
        /// </summary>
        void ValidateRepeat(DataTable dataDt, DataTable relationFieldDt, ImportCustomersInfo importCustomersInfo, bool isValidateMustMore, out DataRow[] repeatRows)
        {
            string filter = "SourceIsRepeat = 1";
            if (importCustomersInfo.CusType == 1)
            {
                filter += " and Source<>'CusName'";//潜在客户导入去重（客户名称重复不能排除）
            }
            repeatRows = relationFieldDt.Select(filter);
            if (repeatRows.Length > 0)
            {
                if (isValidateMustMore)
                {
                    foreach (DataRow repeatrow in repeatRows)
                    {

                        IEnumerable<IGrouping<dynamic, DataRow>> temprows;
                        // For type 1 the contact name column (realname_3) is checked only together
                        // with CusName: two rows count as duplicates when both the customer name
                        // and the contact name match. Without a repeat flag on CusName, the filter
                        // below selects no rows, so contact names are not checked.
                        if (importCustomersInfo.CusType == 1 && ConType.ToStr(repeatrow["Source"]).ToLower() == "realname_3")
                        {
                            if (importCustomersInfo.CusType == 1 && relationFieldDt.Select("Source = 'CusName' AND SourceIsRepeat = 1").Count() > 0)//潜在客户导入去重（客户名称重复），联系人姓名也要不重复
                            {
                                temprows = from t in dataDt.AsEnumerable().Where(t => !string.IsNullOrEmpty(t.Field<string>(repeatrow["Source"].ToString())))
                                           group t by new { Key = t.Field<string>("CusName"), Value = t.Field<string>(repeatrow["Source"].ToString()) } into g
                                           select g;
                            }
                            else
                            {
                                temprows = from t in dataDt.AsEnumerable().Where(t => false)
                                           group t by new { Value = t.Field<string>(repeatrow["Source"].ToString()) } into g
                                           select g;
                            }
                        }
                        else
                        {
                            temprows = from t in dataDt.AsEnumerable().Where(t => !string.IsNullOrEmpty(t.Field<string>(repeatrow["Source"].ToString())))
                                       group t by new { Value = t.Field<string>(repeatrow["Source"].ToString()) } into g
                                       select g;
                        }

                        // Groups with a single row hold unique values and are skipped.
                        foreach (var item in (from m in temprows where m.ToArray().Length > 1 select m))
                        {
                            DataRow[] rows = item.ToArray();
                            // Skip(0) keeps every row of the group.
                            SetErrorRowListMsg(rows.Skip(0).ToArray(), repeatrow["SourceText"].ToString(), repeatrow["TargetName"].ToString(), "在Excel中重复，已跳过");



                        }
                    }
                }

            }
        }

        /// <summary>
        /// Asks the server, for the given owner, whether duplicate checks apply. Returns the
        /// server's boolean, or false with errormsg set when the call fails or the server reports
        /// an error; the caller treats that error as fatal.
        /// </summary>
        bool IsNeedValidateMustMore(int cususerid, out string errormsg)
        {
            errormsg = string.Empty;
            try
            {
                ResponseUrlInfo urlInfo = JsonConvert.DeserializeObject<ResponseUrlInfo>(Utils.Get($"{Constant.Web2Url}/Api/NewClient/Import/IsNeedValidateMustMore.aspx?uids={window.userIdSec}&tableid=39&cususerid={cususerid}"));
                if (urlInfo.st)
                {
                    return ConType.ToBoolean(urlInfo.data);
                }
                else
                {
                    errormsg = urlInfo.errormsg;
                }
            }
            catch (Exception ex)
            {
                errormsg = ex.ToString();
            }
            return false;
        }

        /// <summary>
        /// Turns each table row into a customer JObject keyed by its 1-based position, sorting
        /// fields by relation CusType: type 3 fields go to a linkman object and all others to the
        /// customer. When the user settings forbid repeated CusName and the customer type is 1, a
        /// row whose name matches an earlier customer only adds its linkman to that customer. The
        /// name match ignores case and also requires the same UserID when UserType is 1. Example:
        /// rows 1 and 2 both named ACME give one key, 1, holding linkmen of order 1 and 2; key 2 is
        /// never used, because index still advances.
        /// </summary>
        Dictionary<int, JObject> AssemblyCustomerData(DataTable table, DataTable relationFieldDt, ImportCustomersInfo importCustomersInfo, ImportLogInfo model, DataView userDv)
        {
            // Each row becomes a dynamic object read by column name, including the error column.
            List<object> list = JsonHelpers.Dynamic.ToList(JsonHelpers.ToJson(table));
            Dictionary<int, JObject> dic = new Dictionary<int, JObject>();
            // IsRepeat of the CusName setting, or 0 when no such setting exists.
            int repeat = userDv.ToTable().Select("FieldName='CusName'").AsEnumerable().Select(row => ConType.ToInt32(row["IsRepeat"])).FirstOrDefault();
            int index = 1;
            // When the relation table has no SourceIsRepeat column, linkman names are treated as
            // not checked for repeats.
            bool hasRepeatField = relationFieldDt != null && relationFieldDt.Columns.Contains("SourceIsRepeat");

            foreach (dynamic entity in list)
            {
                JObject customerobj = new JObject();
                JObject linkmanobj = new JObject();
                bool isMerge = false;

                string cusName = Convert.ToString(entity["CusName"]);
                if (repeat == 1 && importCustomersInfo.CusType == 1)//客户名称不允许重复时，同名行合并到同一客户
                {
                    if (importCustomersInfo.UserType == 1)
                    {
                        isMerge = dic.Any(c => ConType.ToStr(c.Value["CusName"]).ToLower() == cusName.ToLower() && ConType.ToStr(c.Value["UserID"]) == Convert.ToString(entity["UserID"] ?? string.Empty));
                    }
                    else
                    {
                        isMerge = dic.Any(c => ConType.ToStr(c.Value["CusName"]).ToLower() == cusName.ToLower());
                    }
                }

                // isrepeat records whether the linkman RealName relation is flagged for duplicate
                // checks. It decides below whether a merged row that has errors still adds its
                // contact.
                bool isrepeat = false;
                foreach (DataRow dr in relationFieldDt.Rows)
                {
                    int cusType = ConType.ToInt32(dr["CusType"]);
                    string fieldName = ConType.ToStr(dr["SourceReal"]);

                    if (cusType == 3)
                    {
                        // Only the linkman field named realname, in any case, sets isrepeat.
                        if (fieldName.ToLower() == "realname")
                        {
                            isrepeat = hasRepeatField ? ConType.ToBoolean(dr["SourceIsRepeat"]) : false;
                        }

                        // Values stay strings here. Conversion to numbers, dates and list codes
                        // happens later in HandleData on the ImportList copy.
                        linkmanobj.Add(fieldName, Convert.ToString(entity[dr["Source"]]));
                    }
                    else
                    {
                        customerobj.Add(fieldName, Convert.ToString(entity[dr["Source"]]));
                    }
                }

                if (!isMerge)
                {
                    List<JObject> linkmans = new List<JObject>();
                    if (importCustomersInfo.CusType == 1)
                    {
                        // For type 1 the row's own contact gets the same order as the customer,
                        // and its MobilePhone is copied up to the customer object.
                        linkmanobj[primaryOrder] = index;
                        linkmans.Add(linkmanobj);
                        customerobj["MobilePhone"] = linkmanobj["MobilePhone"];
                    }
                    // Other customer types start with an empty linkMans array, because only type 1
                    // rows build a contact here.
                    customerobj.Add("linkMans", new JArray(linkmans));
                    customerobj[primaryIsEdit] = false;
                    customerobj[primaryOrder] = index;
                    customerobj[errorMsgField] = Convert.ToString(entity[errorMsgField]);
                    // The state is stored as the string "-1" when the row already carries error
                    // text and "0" otherwise.
                    customerobj[primaryState] = string.IsNullOrEmpty(ConType.ToStr(customerobj[errorMsgField])) ? "0" : "-1";
                    dic.Add(index, customerobj);
                }
                else
                {
                    if (importCustomersInfo.UserType == 1)
                    {
                        // Finds the same customer that the isMerge test matched above.
                        customerobj = dic.FirstOrDefault(t => ConType.ToStr(t.Value["CusName"]).ToLower() == cusName.ToLower() && ConType.ToStr(t.Value["UserID"]) == Convert.ToString(entity["UserID"] ?? string.Empty)).Value;
                    }
                    else
                    {
                        customerobj = dic.FirstOrDefault(t => ConType.ToStr(t.Value["CusName"]).ToLower() == cusName.ToLower()).Value;
                    }
                    if (customerobj != null && importCustomersInfo.CusType == 1)
                    {
                        // When contact names must be unique, a merged row with non-empty error
                        // text does not add its contact. Otherwise the contact is appended with
                        // its own order, so SetErrorRowMsg can later trace that row's errors to
                        // this customer.
                        if (isrepeat)
                        {
                            if (entity["Primary_ErrorMsg"] == null || string.IsNullOrWhiteSpace(Convert.ToString(entity["Primary_ErrorMsg"])))
                            {
                                linkmanobj[primaryOrder] = index;
                                ((JArray)customerobj["linkMans"]).Add(linkmanobj);
                            }
                        }
                        else
                        {
                            linkmanobj[primaryOrder] = index;
                            ((JArray)customerobj["linkMans"]).Add(linkmanobj);
                        }
                    }
                }
                index++;
            }
            return dic;
        }

        /// <summary>
        /// Sends the list-type fields to the server and stores the reply as importInfo.handleData:
        /// option tables in list, column metadata in cuslist and linklist, and the dic used for
        /// address codes. Adds Color and Bold columns to any option table that lacks them, because
        /// HandleListData writes both when it adds an option.
        /// </summary>
        void GetData(out string errormsg)
        {
            errormsg = string.Empty;
            try
            {
                List<string> listDataTypeList = new List<string>() { "list", "list_multistage" };

                var listFieldList = from m in pubWindow.importInfo.relationFieldList where listDataTypeList.Contains(m.DataType) select m;
                List<object> objs = new List<object>();
                foreach (var item in listFieldList)
                {
                    // Table id is 3 for linkman fields and 39 for the rest, matching the lookup in
                    // HandleListData.
                    objs.Add(new { FieldName = item.SourceReal, TableID = item.CusType == 3 ? 3 : 39, DataType = item.DataType });
                }
                string url = Constant.Web2Url + "/Api/NewClient/Import/GetData.aspx?uids=" + window.userIdSec;
                Dictionary<string, string> postdata = new Dictionary<string, string>();
                postdata.Add("fieldNameList", JsonConvert.SerializeObject(objs));
                ResponseUrlInfo responseInfo = JsonConvert.DeserializeObject<ResponseUrlInfo>(Utils.Post(url, postdata));
                if (responseInfo.st)
                {
                    pubWindow.importInfo.handleData = JsonConvert.DeserializeObject<HandleDataInfo>(JsonConvert.SerializeObject(responseInfo.data));

                    foreach (var listdv in pubWindow.importInfo.handleData.list)
                    {
                        if (!listdv.dt.Columns.Contains("Color"))
                        {
                            listdv.dt.Columns.Add("Color", typeof(string));
                        }
                        if (!listdv.dt.Columns.Contains("Bold"))
                        {
                            listdv.dt.Columns.Add("Bold", typeof(string));
                        }
                    }
                }
                else
                {
                    errormsg = responseInfo.errormsg;

                }
            }
            catch (Exception ex)
            {
                errormsg = ex.ToString();

            }
        }

        /// <summary>
        /// Runs each converter over one customer or linkman object, using the relations of that
        /// level. Order matters: string cleanup and the multi-value MobilePhone split run before
        /// HandleOtherData normalises and checks the phone. customer is passed so that a linkman's
        /// phone handling can clear the customer's copy.
        /// </summary>
        void HandleData(JObject obj, JObject customer, List<ImportRelationInfo> relationFieldList)
        {

            HandleStringData(obj, customer, relationFieldList);
            HandleListData(obj, relationFieldList);
            HandleListMultiData(obj, relationFieldList);
            HandleSexData(obj, relationFieldList);
            HandleDateTimeData(obj, relationFieldList);
            HandleBirthdayData(obj, relationFieldList);
            HandleIntData(obj, relationFieldList);
            HandleOtherData(obj, relationFieldList);
        }

        /// <summary>
        /// For text-like fields, strips HTML from the value, writes it back, and then checks it
        /// against the column's MaxLength from handleData; a limit of 0 or missing metadata means
        /// no check. The message shows maxLength and half of it, so a limit of 50 reads as 50
        /// characters or 25 Chinese characters.
        /// </summary>
        void HandleStringData(JObject obj, JObject customer, List<ImportRelationInfo> relationFieldList)
        {
            List<string> stringDataTypeList = new List<string>() { "text", "text_multiple", "text_mobilephone", "text_mobilephone_multiple", "text_email", "text_qq", "text_url", "text_phone", "text_idnumber", "text_chang", "mapaddress_yesenter", "mapaddress_noenter", "textarea", "textarea_edit", "textarea_edit_new" };
            var stringFieldList = from m in relationFieldList where stringDataTypeList.Contains(m.DataType) select m;
            if (stringFieldList.Count() > 0)
            {
                foreach (var field in stringFieldList)
                {
                    string Primary_Field = field.SourceReal;
                    string fieldName = field.SourceReal;
                    // Column metadata is matched by name ignoring case, in linklist for CusType 3
                    // and in cuslist otherwise.
                    DBTableInfo dbtableinfo = field.CusType == 3 ? pubWindow.importInfo.handleData.linklist.Where(m => m.ColumnName.ToLower() == fieldName.ToLower()).FirstOrDefault() : pubWindow.importInfo.handleData.cuslist.Where(m => m.ColumnName.ToLower() == fieldName.ToLower()).FirstOrDefault();

                    int maxLength = dbtableinfo == null ? 0 : ConType.ToInt32(dbtableinfo.MaxLength);

                    string fieldValue = ConType.ToStr(obj[Primary_Field]);
                    fieldValue = Utils.ClearHtml(fieldValue);
                    obj[Primary_Field] = fieldValue;

                    // A MobilePhone field with a multiple-value type is handled per level and then
                    // skips the general length check through continue. Type 1 clears the value on
                    // both objects, type 3 clears the customer copy and keeps the parts as linkman
                    // JSON, and type 2 keeps the parts as customer JSON.
                    if (fieldName.ToLower() == "MobilePhone".ToLower())
                    {
                        if (field.DataType == "text_multiple" || field.DataType == "text_mobilephone_multiple")
                        {
                            if (field.CusType == 1)
                            {
                                customer[Primary_Field] = string.Empty;
                                obj[Primary_Field] = string.Empty;
                            }
                            else if (field.CusType == 3)
                            {
                                customer[Primary_Field] = string.Empty;
                                List<MultipleInputDAO.MultipleInputItem> itemList = new List<MultipleInputDAO.MultipleInputItem>();
                                // Splits on ASCII and full-width commas and semicolons, so "a，b;c"
                                // yields three parts.
                                string[] values = fieldValue.Split(new char[] { ',', ';', '，', '；' });
                                foreach (string o in values)
                                {


                                    if (!string.IsNullOrEmpty(o))
                                    {
                                        itemList.Add(new MultipleInputDAO.MultipleInputItem("", o));
                                        // An overlong part stops the loop, and the JSON built from
                                        // the parts before it stays.
                                        if (maxLength > 0 && (!string.IsNullOrEmpty(o) && Utils.StringLen(o) > maxLength))
                                        {
                                            SetErrorRowMsg(obj, field.SourceText, field.TargetName, $"内容超长,长度不能大于{maxLength}个字符({maxLength / 2}个汉字)");
                                            break;
                                        }
                                        // The JSON is rebuilt after each part, with the first part
                                        // titled 主要, and the field itself keeps only the first
                                        // part.
                                        if (itemList.Count > 0)
                                        {
                                            List<MultipleInputDAO.MultipleInputModel> tmodel = new List<MultipleInputDAO.MultipleInputModel>();
                                            itemList[0].Title = "主要";
                                            tmodel.Add(new MultipleInputDAO.MultipleInputModel
                                            {
                                                FieldName = fieldName,
                                                ItemList = itemList
                                            });

                                            obj["importLinkmanMultiListJson"] = JsonConvert.SerializeObject(tmodel);
                                            obj[Primary_Field] = itemList[0].Content;
                                        }
                                    }
                                }
                            }
                            else if (field.CusType == 2)
                            {
                                List<MultipleInputDAO.MultipleInputItem> itemList = new List<MultipleInputDAO.MultipleInputItem>();
                                string[] values = fieldValue.Split(new char[] { ',', ';', '，', '；' });
                                // Here an overlong part abandons the field: no JSON is written and
                                // the field keeps the full cleaned text.
                                bool isBreak = false;
                                foreach (string o in values)
                                {
                                    if (!string.IsNullOrEmpty(o))
                                    {
                                        itemList.Add(new MultipleInputDAO.MultipleInputItem("", o));
                                        if (maxLength > 0 && (!string.IsNullOrEmpty(o) && Utils.StringLen(o) > maxLength))
                                        {
                                            SetErrorRowMsg(obj, field.SourceText, field.TargetName, $"内容超长,长度不能大于{maxLength}个字符({maxLength / 2}个汉字)");
                                            isBreak = true;
                                            break;
                                        }
                                    }
                                }
                                if (isBreak)
                                {
                                    continue;
                                }
                                if (itemList.Count > 0)
                                {
                                    List<MultipleInputDAO.MultipleInputModel> tmodel = new List<MultipleInputDAO.MultipleInputModel>();
                                    itemList[0].Title = "主要";
                                    tmodel.Add(new MultipleInputDAO.MultipleInputModel
                                    {
                                        FieldName = fieldName,
                                        ItemList = itemList
                                    });

                                    obj["cusMultiListJson"] = JsonConvert.SerializeObject(tmodel);
                                    obj[Primary_Field] = itemList[0].Content;
                                }
                            }
                            continue;
                        }
                    }

                    if (maxLength > 0 && !string.IsNullOrEmpty(fieldValue) && Utils.StringLen(fieldValue) > maxLength)
                    {
                        SetErrorRowMsg(obj, field.SourceText, field.TargetName, $"内容超长,长度不能大于{maxLength}个字符({maxLength / 2}个汉字)");
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the text of a single-choice list field with the option's integer Value, looking
        /// up the exact Text in handleData's option table for that field and table id. Empty text
        /// and fields without option data become 0. Text that is not in the list is added as a new
        /// option when the list is editable and has at most 500 entries, and AddListItemConfig
        /// posts the change. The option table is shared, so later rows with the same text find the
        /// added option.
        /// </summary>
        void HandleListData(JObject obj, List<ImportRelationInfo> relationFieldList)
        {
            List<string> listDataTypeList = new List<string>() { "list" };
            var listFieldList = from m in relationFieldList where listDataTypeList.Contains(m.DataType) select m;
            if (listFieldList.Count() > 0)
            {
                foreach (var field in listFieldList)
                {
                    string Primary_Field = field.SourceReal;
                    string fieldname = field.SourceReal;

                    ListDvInfo listdvinfo = pubWindow.importInfo.handleData.list.Where(x => x.fieldName == fieldname && x.tableid == (field.CusType == 3 ? 3 : 39)).FirstOrDefault();
                    // A field absent from the object, or one without option data, is set to 0.
                    if (obj.ContainsKey(Primary_Field) && listdvinfo != null)
                    {
                        bool isedit = listdvinfo.isedit;
                        DataView dv = listdvinfo.dt.DefaultView;

                        bool isadd = false;
                        DataTable table = dv.Table;
                        string tempText = ConType.ToStr(obj[Primary_Field]);
                        if (!string.IsNullOrEmpty(tempText))
                        {
                            try
                            {
                                // Single quotes are doubled for the filter syntax, so it's is
                                // matched as it''s. An exception in this check is swallowed and
                                // leaves isadd false, and the second Select below reports the
                                // error.
                                if (table.Select("Text='" + tempText.Replace("'", "''") + "'").Length == 0)
                                {
                                    //下拉中没有该选项时自动添加一个选项
                                    if (isedit && dv.Count <= 500)
                                    {
                                        // The new Value is one above the current maximum: options
                                        // valued 1 to 7 give 8.
                                        int maxValue = 0;
                                        DataView maxDv = new DataView(table);
                                        if (maxDv.Count > 0)
                                        {
                                            maxDv.Sort = "Value desc";
                                            maxValue = ConType.ToInt32(maxDv[0]["Value"]);
                                        }

                                        int newValue = maxValue + 1;
                                        DataRow newdr = table.NewRow();
                                        newdr["Text"] = tempText;
                                        newdr["Value"] = newValue;
                                        newdr["Checked"] = "false";
                                        newdr["Sort"] = "1000";
                                        newdr["Color"] = "";
                                        newdr["Bold"] = "false";
                                        table.Rows.Add(newdr);
                                        isadd = true;
                                    }
                                }
                            }
                            catch (Exception)
                            {

                            }
                        }
                        if (isadd)
                        {
                            string errormsg;
                            // listItemDic counts options added per field during this import.
                            // AddListItemConfig uses that count to send back=false after the first
                            // addition.
                            bool result = AddListItemConfig(field.CusType == 3 ? 3 : 39, fieldname, table, out errormsg);
                            if (!result)
                            {
                                SetErrorRowMsg(obj, field.SourceText, field.TargetName, errormsg);
                            }
                            else if (pubWindow.importInfo.listItemDic.ContainsKey(fieldname))
                            {
                                pubWindow.importInfo.listItemDic[fieldname]++;
                            }
                            else
                            {
                                pubWindow.importInfo.listItemDic[fieldname] = 1;
                            }
                        }
                        try
                        {
                            if (!string.IsNullOrEmpty(tempText))
                            {
                                DataRow[] temprows = table.Select("Text='" + tempText.Replace("'", "''") + "'");

                                if (temprows.Length > 0)
                                {
                                    // The field becomes the option's integer Value.
                                    obj[Primary_Field] = ConType.ToInt32(temprows[0]["Value"]);
                                }
                                else
                                {
                                    // Reached when the text is still missing after the add
                                    // attempt, for example because the list was not editable or
                                    // already had more than 500 options.
                                    SetErrorRowMsg(obj, field.SourceText, field.TargetName, "该下拉不存在此项且新增此项失败，可能因为下拉选项已超过500项或无权限编辑该下拉框");
                                }
                            }
                            else
                            {
                                obj[Primary_Field] = 0;
                            }
                        }
                        catch (Exception ex)
                        {
                            string errstr = ex.Message;
                            // Text containing VLOOKUP gets a fixed message about unsupported Excel
                            // operators instead of the exception text.
                            if (tempText.Contains("VLOOKUP"))
                                errstr = "不支持EXCEL运算符";
                            SetErrorRowMsg(obj, field.SourceText, field.TargetName, errstr);
                        }
                    }
                    else
                    {
                        obj[Primary_Field] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// address_select text is converted to an integer city code through MultilevelFileManage
        /// using handleData.dic. list_multistage text is converted to a code using the option table
        /// found by field name alone; a lookup error is recorded, but the returned text is still
        /// written. Empty text or a missing table gives 0.
        /// </summary>
        void HandleListMultiData(JObject obj, List<ImportRelationInfo> relationFieldList)
        {
            List<string> listmultiDataTypeList = new List<string>() { "list_multistage", "address_select" };
            var listMultiFieldList = from m in relationFieldList where listmultiDataTypeList.Contains(m.DataType) select m;
            if (listMultiFieldList.Count() > 0)
            {
                foreach (var field in listMultiFieldList)
                {
                    string Primary_Field = field.SourceReal;
                    string fieldname = field.SourceReal;
                    string fieldText = ConType.ToStr(obj[Primary_Field]).Trim();

                    if (field.DataType == "address_select")
                    {
                        obj[Primary_Field] = ConType.ToInt32(MultilevelFileManage.GetCityCode(fieldText, pubWindow.importInfo.handleData.dic));
                    }
                    else
                    {
                        ListDvInfo listdvinfo = pubWindow.importInfo.handleData.list.Where(x => x.fieldName == fieldname).FirstOrDefault();
                        if (!string.IsNullOrEmpty(fieldText) && listdvinfo != null)
                        {
                            DataView temp_dv = listdvinfo.dt.DefaultView;

                            string errormsg = string.Empty;
                            fieldText = MultilevelFileManage.GetListMultiCodeByName(fieldname, fieldText, temp_dv, ref errormsg);
                            if (!string.IsNullOrEmpty(errormsg))
                            {
                                SetErrorRowMsg(obj, field.SourceText, field.TargetName, errormsg);
                            }
                            obj[Primary_Field] = fieldText;
                        }
                        else
                        {
                            obj[Primary_Field] = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Empty text becomes 0, the text 女 becomes 2, and any other text becomes 1.
        /// </summary>
        void HandleSexData(JObject obj, List<ImportRelationInfo> relationFieldList)
        {
            List<string> sexDataTypeList = new List<string>() { "sex" };
            var sexFieldList = from m in relationFieldList where sexDataTypeList.Contains(m.DataType) select m;
            if (sexFieldList.Count() > 0)
            {
                foreach (var field in sexFieldList)
                {
                    string Primary_Field = field.SourceReal;

                    string tempText = ConType.ToStr(obj[Primary_Field]);
                    if (string.IsNullOrEmpty(tempText))
                    {
                        obj[Primary_Field] = 0;

                    }
                    else
                    {
                        obj[Primary_Field] = tempText == "女" ? 2 : 1;
                    }
                }
            }
        }

        /// <summary>
        /// Normalises Chinese-style date and time text before DateTime.TryParse. Year and month
        /// markers become hyphens and the day marker is dropped. Hour markers become colons only
        /// when a minute marker is present, and minute markers only when a second marker is
        /// present, so 14点30分 becomes 14:30分 and then 14:30. A parsed value outside
        /// Constant.DefaultTime to Constant.MaxTime is an error, and empty text becomes
        /// Constant.DefaultTime.
        /// </summary>
        void HandleDateTimeData(JObject obj, List<ImportRelationInfo> relationFieldList)
        {
            List<string> datetimeDataTypeList = new List<string>() { "datetime", "date" };
            var datetimeFieldList = from m in relationFieldList where datetimeDataTypeList.Contains(m.DataType) select m;
            if (datetimeFieldList.Count() > 0)
            {
                foreach (var field in datetimeFieldList)
                {
                    string Primary_Field = field.SourceReal;

                    string tempText = ConType.ToStr(obj[Primary_Field]).Trim();
                    if (!string.IsNullOrEmpty(tempText))
                    {
                        // Non-breaking spaces, common in copied cells, would make the parse fail.
                        tempText = tempText.Replace("\u00A0", "");
                        tempText = tempText.Replace("年", "-").Replace("月", "-").Replace("日", "");
                        if (tempText.Contains("分"))
                        {
                            tempText = tempText.Replace("点", ":").Replace("时", ":");
                        }
                        else
                        {
                            tempText = tempText.Replace("点", "").Replace("时", "");
                        }
                        if (tempText.Contains("秒"))
                        {
                            tempText = tempText.Replace("分", ":").Replace("秒", "");
                        }
                        else
                        {
                            tempText = tempText.Replace("分", "");
                        }

                        DateTime dt;
                        if (DateTime.TryParse(tempText, out dt))
                        {
                            if (dt < Constant.DefaultTime || dt > Constant.MaxTime)
                            {
                                SetErrorRowMsg(obj, field.SourceText, field.TargetName, "超出范围，请输入【1900-01-01】到【9999-12-31】之间的日期");
                            }
                            else
                            {
                                obj[Primary_Field] = dt;
                            }
                        }
                        else
                        {
                            SetErrorRowMsg(obj, field.SourceText, field.TargetName, "不为日期类型");
                        }
                    }
                    else
                    {
                        obj[Primary_Field] = Constant.DefaultTime;
                    }

                }
            }
        }
        /// <summary>
        /// Sets BirthdayType to 1 for each birthday field, even when the value is empty; empty
        /// values are otherwise left as they are. Eight-character text is read as four year, two
        /// month and two day characters joined with hyphens, and other text gets its Chinese
        /// markers replaced. A parsed date is stored as a yyyy-MM-dd string in the field, as a
        /// DateTime in Birthday1, and as the ChineseCalendarInfo result in Birthday2.
        /// </summary>
        void HandleBirthdayData(JObject obj, List<ImportRelationInfo> relationFieldList)
        {
            List<string> birthdayDataTypeList = new List<string>() { "birthday" };
            var birthdayFieldList = from m in relationFieldList where birthdayDataTypeList.Contains(m.DataType) select m;
            if (birthdayFieldList.Count() > 0)
            {
                foreach (var field in birthdayFieldList)
                {
                    obj["BirthdayType"] = 1;
                    string Primary_Field = field.SourceReal;
                    string tempText = ConType.ToStr(obj[Primary_Field]);

                    if (!string.IsNullOrEmpty(tempText))
                    {
                        if (tempText.Length == 8)
                        {
                            string tempText1 = ConType.ToStr(tempText);
                            string yearstr1 = tempText1.Substring(0, 4);
                            string monthstr1 = tempText1.Substring(4, 2);
                            string daystr1 = tempText1.Substring(6, 2);
                            tempText = yearstr1 + '-' + monthstr1 + '-' + daystr1;
                        }
                        else
                        {
                            tempText = tempText.Replace("年", "-").Replace("月", "-").Replace("日", "");
                        }


                        DateTime dt;
                        if (DateTime.TryParse(tempText, out dt))
                        {
                            obj[Primary_Field] = ConType.ToDateTime(tempText).ToString("yyyy-MM-dd");
                            obj["Birthday1"] = dt;


                            ChineseCalendarInfo info = new ChineseCalendarInfo();
                            obj["Birthday2"] = info.GetYdataBydata(dt);
                        }
                        else
                        {
                            SetErrorRowMsg(obj, field.SourceText, field.TargetName, "不为日期类型");
                        }


                    }
                }
            }
        }

        /// <summary>
        /// Removes thousands separators and writes the text back, then rejects anything that is not
        /// a number or is longer than nine characters: 1,234,567,890 becomes 1234567890, which has
        /// ten digits and fails. The value stays a string, and empty text becomes 0.
        /// </summary>
        void HandleIntData(JObject obj, List<ImportRelationInfo> relationFieldList)
        {
            List<string> intDataTypeList = new List<string>() { "int", "int_money" };
            var intFieldList = from m in relationFieldList where intDataTypeList.Contains(m.DataType) select m;
            if (intFieldList.Count() > 0)
            {
                foreach (var field in intFieldList)
                {
                    string Primary_Field = field.SourceReal;
                    int maxLength = 9;
                    string tempText = ConType.ToStr(obj[Primary_Field]);
                    if (!string.IsNullOrEmpty(tempText))
                    {
                        tempText = tempText.Replace(",", "");
                        obj[Primary_Field] = tempText;
                        if (!UtilsCheck.IsNum(tempText))
                        {
                            SetErrorRowMsg(obj, field.SourceText, field.TargetName, "不合法的数字");

                        }
                        else if (maxLength > 0 && tempText.Length > maxLength)
                        {
                            SetErrorRowMsg(obj, field.SourceText, field.TargetName, $"内容超长,长度不能大于{maxLength}个数字)");
                        }

                    }
                    else
                    {
                        obj[Primary_Field] = 0;
                    }
                }
            }
        }

        /// <summary>
        /// MobilePhone fields are matched by name, whatever their data type. The value loses plain
        /// and ideographic spaces and the two invisible marks, passes through the Utils filters,
        /// and is then checked either as one number (text_mobilephone, only when non-empty) or as a
        /// list split on commas and semicolons (text_mobilephone_multiple). A failed check records
        /// an error and leaves the field unchanged; otherwise the normalised text is written back.
        /// Age fields must parse as int but are not rewritten.
        /// </summary>
        void HandleOtherData(JObject obj, List<ImportRelationInfo> relationFieldList)
        {
            var mobilephoneFieldList = from m in relationFieldList where m.SourceReal.ToLower() == "mobilephone".ToLower() select m;
            if (mobilephoneFieldList.Count() > 0)
            {
                foreach (var field in mobilephoneFieldList)
                {
                    string Primary_Field = field.SourceReal;
                    string type = field.DataType;
                    string tempText = ConType.ToStr(obj[Primary_Field]);
                    tempText = tempText.Replace(" ", "");
                    tempText = Utils.SBCCaseToNumberic(tempText);
                    tempText = tempText.Replace(" ", "").Replace("\u3000", "");
                    tempText = Utils.MobilePhoneFilter(tempText.Replace("\u202C", "").Replace("\u202D", ""));//两个不可见的特殊字符，16进制值(0xE280AC,0xE280AD)

                    if (type == "text_mobilephone")
                    {
                        if (!string.IsNullOrEmpty(tempText))
                        {
                            tempText = Utils.PhoneFilter(tempText);
                            if (!UtilsCheck.IsMobilePhone(tempText))
                            {
                                SetErrorRowMsg(obj, field.SourceText, field.TargetName, "不是有效的手机号码");
                                continue;
                            }
                        }
                    }
                    else if (type == "text_mobilephone_multiple")
                    {
                        // One invalid part fails the whole field.
                        if (ConType.ToStr(tempText).Split(new char[] { ',', ';', '，', '；' }).Any(m => !UtilsCheck.IsMobilePhone(m)))
                        {
                            SetErrorRowMsg(obj, field.SourceText, field.TargetName, "包含无效的手机号码");
                            continue;
                        }
                    }

                    obj[Primary_Field] = tempText;
                }
            }

            var ageFieldList = from m in relationFieldList where m.SourceReal.ToLower() == "age".ToLower() select m;
            if (ageFieldList.Count() > 0)
            {
                foreach (var field in ageFieldList)
                {
                    string Primary_Field = field.SourceReal;
                    string type = field.DataType;
                    string tempText = ConType.ToStr(obj[Primary_Field]);

                    if (!string.IsNullOrEmpty(tempText))
                    {
                        int numvalue;
                        if (!int.TryParse(tempText, out numvalue))
                        {
                            SetErrorRowMsg(obj, field.SourceText, field.TargetName, "不合法的整数");
                        }
                    }

                }
            }


        }

        /// <summary>
        /// Posts the whole option table of a field to the server. back is true only until
        /// listItemDic shows an earlier addition for that field. Returns true on success, or false
        /// with errormsg set.
        /// </summary>
        bool AddListItemConfig(int tableid, string fieldName, DataTable listDt, out string errormsg)
        {
            errormsg = string.Empty;
            try
            {
                bool back = true;
                if (pubWindow.importInfo.listItemDic.ContainsKey(fieldName) && pubWindow.importInfo.listItemDic[fieldName] > 0)//之前有新增的选项，不保存回编辑端，以免顺序乱了
                {
                    back = false;
                }
                string url = string.Format("{0}/Api/NewClient/Import/AddListItemConfig.aspx?uids={1}&tableid={2}&back={3}&fieldname={4}", Constant.Web2Url, window.userIdSec, tableid, back, fieldName);
                Dictionary<string, string> postdata = new Dictionary<string, string>();
                postdata.Add("listDt", JsonConvert.SerializeObject(listDt));
                ResponseUrlInfo responseInfo = JsonConvert.DeserializeObject<ResponseUrlInfo>(Utils.Post(url, postdata));
                if (responseInfo.st)
                {
                    return true;
                }
                else
                {
                    errormsg = responseInfo.errormsg;
                }
            }
            catch (Exception ex)
            {
                errormsg = ex.Message;
            }
            return false;
        }

        /// <summary>
        /// Sets model.Status to 1 and reports it for ImportLogID. errormsg is set when the server
        /// refuses or the call throws.
        /// </summary>
        void StartImport(ImportLogInfo model, out string errormsg)
        {
            errormsg = string.Empty;

            try
            {
                model.Status = 1;
                // Posts an empty body; the status and log id travel in the query string.
                ResponseUrlInfo urlInfo = JsonConvert.DeserializeObject<ResponseUrlInfo>(Utils.Post($"{Constant.Web2Url}/Api/NewClient/Import/UpdateImportLog.aspx?uids={window.userIdSec}&status={model.Status}&importLogID={model.ImportLogID}", string.Empty, true));
                if (!urlInfo.st)
                {
                    errormsg = urlInfo.errormsg;
                }
            }
            catch (Exception ex)
            {
                errormsg = ex.ToString();
            }

        }

        /// <summary>
        /// Reports the final status (2 by default, -1 for failures) for importInfo.model, not for
        /// any model the caller holds. The request is multipart form data: the model's counts and
        /// ErrorMsg as JSON under model, plus the log file under file when a path is given and
        /// exists. simple goes into the query, and ReImport passes true.
        /// </summary>
        void EndImport(string file, bool simple, out string errormsg, int status = 2)
        {
            errormsg = string.Empty;
            try
            {

                ImportLogInfo model = pubWindow.importInfo.model;
                // Overwrites model.Status, so the status sent is always the one passed here.
                model.Status = status;

                string url = $"{Constant.Web2Url}/Api/NewClient/Import/UpdateImportLog.aspx?uids={window.userIdSec}&status={model.Status}&simple={simple}";

                MultipartFormDataContent multipartFormDataContent = new MultipartFormDataContent();
                // An empty or missing path sends only the model part, as on the failure paths that
                // pass string.Empty.
                if (!string.IsNullOrEmpty(file) && File.Exists(file))
                {
                    byte[] fileBuffer = File.ReadAllBytes(file);
                    multipartFormDataContent.Add(new ByteArrayContent(fileBuffer), "file", Path.GetFileName(file));
                }
                // The JSON part is encoded as gb2312.
                multipartFormDataContent.Add(new StringContent(JsonConvert.SerializeObject(new { ImportType = model.ImportType, CreateUserID = model.CreateUserID, CompanyID = model.CompanyID, ImportLogID = model.ImportLogID, TotalCount = model.TotalCount, SuccessCount = model.SuccessCount, ErrorMsg = model.ErrorMsg }), Encoding.GetEncoding("gb2312")), "model");

                //上传
                HttpClient httpClient = new HttpClient();
                // Blocks on Result, so the upload runs synchronously on the calling thread.
                string responseStringJson = httpClient.PostAsync(url, multipartFormDataContent).Result.Content.ReadAsStringAsync().Result;
                httpClient.Dispose();
                ResponseUrlInfo urlInfo = JsonConvert.DeserializeObject<ResponseUrlInfo>(responseStringJson);
                if (!urlInfo.st)
                {
                    errormsg = urlInfo.errormsg;
                }
            }
            catch (Exception ex)
            {
                errormsg = ex.Message;
            }
        }

        /// <summary>
        /// Re-imports one object after the user edited it in the grid. It clears the error, sets
        /// state 0, and stores the object under its order in both dictionaries. It then re-checks
        /// required fields (linkman fields on each contact) and, when RealName_3 is flagged for
        /// repeats, duplicate contact names within this customer; any error sets state -1 and
        /// stops. Otherwise it converts, posts, rebuilds the log from all rows, closes the log with
        /// simple=true and sends the short message.
        /// </summary>
        public void ReImport(JObject obj)
        {
            obj[errorMsgField] = string.Empty;
            obj[primaryState] = 0;
            int order = ConType.ToInt32(obj[primaryOrder]);

            if (pubWindow.importInfo.ShowImportList.ContainsKey(order))
            {
                // The same object instance goes into both dictionaries, unlike the JSON copies
                // made in GetImportData, so the conversions by HandleData below also change what
                // the grid shows.
                pubWindow.importInfo.ShowImportList[order] = obj;
                pubWindow.importInfo.ImportList[order] = obj;
            }

            DataRow[] mustrows = pubWindow.importInfo.relationFieldDt.Select("SourceIsMust = 1");

            if (mustrows.Length > 0)
            {
                foreach (DataRow m in mustrows)
                {
                    if (ConType.ToInt32(m["CusType"]) == 3)
                    {
                        // Each contact missing the field adds its own message to the customer.
                        foreach (JObject linkman in obj["linkMans"])
                        {
                            if (string.IsNullOrEmpty(ConType.ToStr(linkman[m["SourceReal"]])))
                            {
                                SetErrorRowMsg(obj, m["SourceText"].ToString(), m["TargetName"].ToString(), "为必填项");
                            }
                        }
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(ConType.ToStr(obj[m["SourceReal"]])))
                        {
                            SetErrorRowMsg(obj, m["SourceText"].ToString(), m["TargetName"].ToString(), "为必填项");
                        }
                    }

                }

            }


            DataRow[] linkmanrepeatrows = pubWindow.importInfo.relationFieldDt.Select("Source = 'RealName_3' AND SourceIsRepeat = 1");
            if (linkmanrepeatrows.Length > 0)
            {
                List<string> repeatnames = new List<string>();

                foreach (JObject linkman in obj["linkMans"])
                {
                    string repeatname = linkman["RealName"].ToString();
                    if (repeatnames.Contains(repeatname))
                    {
                        SetErrorRowMsg(obj, linkmanrepeatrows[0]["SourceText"].ToString(), linkmanrepeatrows[0]["TargetName"].ToString(), "在Excel中重复，已跳过");
                        continue;
                    }
                    repeatnames.Add(repeatname);
                }
            }

            // Error text left by these checks skips conversion and posting.
            if (!string.IsNullOrEmpty(obj[errorMsgField].ToString()))
            {
                obj[primaryState] = -1;
                MessageHelper.ShowErrorInfo("", 3000);
                return;
            }

            HandleData(obj, obj, (from x in pubWindow.importInfo.relationFieldList where x.CusType != 3 select x).ToList());
            foreach (JObject linkman in obj["linkMans"])
            {
                HandleData(linkman, obj, (from x in pubWindow.importInfo.relationFieldList where x.CusType == 3 select x).ToList());
                obj[errorMsgField] = ConType.ToStr(obj[errorMsgField]) + ConType.ToStr(linkman[errorMsgField]);
            }

            Dictionary<int, List<CustomersInfo>> dic = new Dictionary<int, List<CustomersInfo>>();

            // Results go into a fresh dic, so SendMsgSimple reports only this object.
            ImportList(new List<JObject> { obj }, ref dic);
            int excelErrorCount;
            int dataSuccessCount;
            // The log is rebuilt from every ShowImportList entry, so its counts cover the whole
            // import, not just this object.
            string file = CreateImportLog(out excelErrorCount, out dataSuccessCount);
            string errormsg;
            EndImport(file, true, out errormsg, 2);
            if (!string.IsNullOrEmpty(errormsg))
            {
                MessageHelper.ShowErrorInfo(errormsg, 3000);
            }
            SendMsgSimple(dic, out errormsg);
            if (!string.IsNullOrEmpty(errormsg))
            {
                MessageHelper.ShowErrorInfo(errormsg, 3000);
            }
        }

        /// <summary>
        /// Imports one object with its own post. If it has no error, it converts the object and its
        /// linkmen, appends their messages, and posts the object alone when it is still clean.
        /// Success merges the server's records into dic and sets state 1; an error or exception
        /// sets -1. The final error text and state are copied to the grid entry with the same
        /// order.
        /// </summary>
        void Import(JObject obj, ref Dictionary<int, List<CustomersInfo>> dic)
        {
            try
            {
                if (string.IsNullOrEmpty(ConType.ToStr(obj[errorMsgField])))
                {

                    HandleData(obj, obj, (from x in pubWindow.importInfo.relationFieldList where x.CusType != 3 select x).ToList());
                    foreach (JObject linkman in obj["linkMans"])
                    {
                        HandleData(linkman, obj, (from x in pubWindow.importInfo.relationFieldList where x.CusType == 3 select x).ToList());
                        obj[errorMsgField] = ConType.ToStr(obj[errorMsgField]) + ConType.ToStr(linkman[errorMsgField]);
                    }

                    if (string.IsNullOrEmpty(ConType.ToStr(obj[errorMsgField])))
                    {

                        string url = Constant.Web2Url + "/Api/NewClient/Import/Import.aspx?uids=" + window.userIdSec;
                        Dictionary<string, string> postdata = new Dictionary<string, string>();
                        postdata.Add("json", JsonConvert.SerializeObject(obj));
                        postdata.Add("model", JsonConvert.SerializeObject(pubWindow.importInfo.model));
                        postdata.Add("importCustomersInfo", JsonConvert.SerializeObject(pubWindow.importInfo.importCustomersInfo));
                        postdata.Add("relationDt", JsonConvert.SerializeObject(pubWindow.importInfo.relationFieldDt));
                        ResponseUrlInfo responseInfo = JsonConvert.DeserializeObject<ResponseUrlInfo>(Utils.Post(url, postdata));
                        if (!responseInfo.st)
                        {
                            obj[errorMsgField] = responseInfo.errormsg;//导入报错日志

                            obj[primaryState] = -1;
                        }
                        else
                        {
                            var resultInfo = JsonConvert.DeserializeObject<ImportReturnInfo>(JsonConvert.SerializeObject(responseInfo.data));
                            // The owner list returned by the server replaces the one sent with the
                            // next request.
                            pubWindow.importInfo.importCustomersInfo.CusUserList = resultInfo.CusUserList;
                            foreach (int key in resultInfo.dic.Keys)
                            {
                                if (resultInfo.dic[key] != null)
                                {
                                    if (dic.ContainsKey(key))
                                    {
                                        dic[key].AddRange(resultInfo.dic[key]);
                                    }
                                    else
                                    {
                                        dic.Add(key, resultInfo.dic[key]);
                                    }
                                }
                            }


                            obj[primaryState] = 1;

                        }
                    }
                    else
                    {
                        obj[primaryState] = -1;
                    }
                }
                else
                {
                    obj[primaryState] = -1;
                }

            }
            catch (Exception ex)
            {
                obj[errorMsgField] = ex.Message;
                obj[primaryState] = -1;
            }


            if (pubWindow.importInfo.ShowImportList.ContainsKey(ConType.ToInt32(obj[primaryOrder])))
            {
                pubWindow.importInfo.ShowImportList[ConType.ToInt32(obj[primaryOrder])][errorMsgField] = obj[errorMsgField];
                pubWindow.importInfo.ShowImportList[ConType.ToInt32(obj[primaryOrder])][primaryState] = obj[primaryState];
            }
        }


        /// <summary>
        /// Posts a batch. Objects that already carry error text are marked -1 and left out of the
        /// post, which sends only state 0 objects along with the model, options and relation table.
        /// When the server reports failure, every object of the batch gets its message and -1. On
        /// success, resultDic gives a message per order, where empty means imported (1), and
        /// objects absent from it keep their state. Error text and state are then copied to
        /// ShowImportList.
        /// </summary>
        void ImportList(List<JObject> list, ref Dictionary<int, List<CustomersInfo>> dic)
        {
            try
            {

                foreach (JObject obj in list)
                {
                    if (!string.IsNullOrEmpty(ConType.ToStr(obj[errorMsgField])))
                    {
                        obj[primaryState] = -1;
                    }
                }
                string url = Constant.Web2Url + "/Api/NewClient/Import/ImportList.aspx?uids=" + window.userIdSec;
                Dictionary<string, string> postdata = new Dictionary<string, string>();
                // Objects with state -1 stay in list for the status copy at the end but are
                // filtered out of the posted JSON.
                postdata.Add("json", JsonConvert.SerializeObject(from x in list where ConType.ToInt32(x[primaryState]) == 0 select x));//只处理正常数据
                postdata.Add("model", JsonConvert.SerializeObject(pubWindow.importInfo.model));
                postdata.Add("importCustomersInfo", JsonConvert.SerializeObject(pubWindow.importInfo.importCustomersInfo));
                postdata.Add("relationDt", JsonConvert.SerializeObject(pubWindow.importInfo.relationFieldDt));
                ResponseUrlInfo responseInfo = JsonConvert.DeserializeObject<ResponseUrlInfo>(Utils.Post(url, postdata));
                if (!responseInfo.st)
                {
                    foreach (JObject obj in list)
                    {
                        obj[errorMsgField] = responseInfo.errormsg;//导入报错日志

                        obj[primaryState] = -1;
                    }
                }
                else
                {
                    var resultInfo = JsonConvert.DeserializeObject<ImportReturnInfo>(JsonConvert.SerializeObject(responseInfo.data));
                    // CusUserList is replaced with each reply, so the next batch sends the
                    // server's updated owner list.
                    pubWindow.importInfo.importCustomersInfo.CusUserList = resultInfo.CusUserList;
                    // The import tasks share dic.
                    lock (importLock)
                    {
                        // Records under an existing key are appended; a null list for a key is
                        // ignored.
                        foreach (int key in resultInfo.dic.Keys)
                        {
                            if (resultInfo.dic[key] != null)
                            {
                                if (dic.ContainsKey(key))
                                {
                                    dic[key].AddRange(resultInfo.dic[key]);
                                }
                                else
                                {
                                    dic.Add(key, resultInfo.dic[key]);
                                }
                            }
                        }
                    }
                    foreach (JObject obj in list)
                    {
                        // resultDic is keyed by the row order, the same key that ImportList uses.
                        int rowIndex = ConType.ToInt32(obj[primaryOrder]);
                        if (resultInfo.resultDic.ContainsKey(rowIndex))
                        {
                            obj[errorMsgField] = resultInfo.resultDic[rowIndex];
                            obj[primaryState] = string.IsNullOrEmpty(resultInfo.resultDic[rowIndex]) ? 1 : -1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception marks the whole batch as failed with its message.
                foreach (JObject obj in list)
                {

                    obj[errorMsgField] = ex.Message;
                    obj[primaryState] = -1;
                }
            }



            foreach (JObject obj in list)
            {
                if (pubWindow.importInfo.ShowImportList.ContainsKey(ConType.ToInt32(obj[primaryOrder])))
                {
                    pubWindow.importInfo.ShowImportList[ConType.ToInt32(obj[primaryOrder])][errorMsgField] = obj[errorMsgField];
                    pubWindow.importInfo.ShowImportList[ConType.ToInt32(obj[primaryOrder])][primaryState] = obj[primaryState];
                }
            }
        }

        /// <summary>
        /// Shape of a successful import reply: the updated owner list, records grouped by an
        /// integer key for the result message, and the error text for each row order.
        /// </summary>
        class ImportReturnInfo
        {
            public List<AssignPeopleInfo> CusUserList = new List<AssignPeopleInfo>();
            public Dictionary<int, List<CustomersInfo>> dic = new Dictionary<int, List<CustomersInfo>>();
            public Dictionary<int, string> resultDic = new Dictionary<int, string>();
        }


        /// <summary>
        /// Copies every failed sheet row into a new .xls, with the error text in red in an added
        /// first column, and computes the counts. A customer with several linkmen means one sheet
        /// row per linkman, found by the linkman's order; any other customer means one row, found
        /// by the customer's order. successcount counts imported sheet rows, excelErrorCount failed
        /// sheet rows, and dataSuccessCount customers counted as successful. A three-contact
        /// customer imported plus a single-row customer failed give 3, 1 and 1, and TotalCount
        /// becomes 4. The file is written only when at least one row failed; otherwise an empty
        /// path is returned.
        /// </summary>
        string CreateImportLog(out int excelErrorCount, out int dataSuccessCount)
        {
            int successcount = 0;
            excelErrorCount = 0;
            dataSuccessCount = 0;
            int errorcount = 0;
            string logfilename = string.Empty;
            // The extension picks the reader: .xls uses HSSF and anything else uses XSSF.
            string filetype = Path.GetExtension(pubWindow.importInfo.model.FileName).Trim('.').ToLower();
            IWorkbook workbook;
            // FileShare.ReadWrite lets the source be read while another process has it open.
            using (FileStream fs = new FileStream(pubWindow.importInfo.model.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                IWorkbook originalWorkbook;
                if (filetype == "xls")
                {
                    originalWorkbook = new HSSFWorkbook(fs);
                }
                else
                {
                    originalWorkbook = new XSSFWorkbook(fs);
                }
                workbook = originalWorkbook;
            }
            // The log is always written as .xls (HSSF), whatever the source format.
            HSSFWorkbook ewb = new HSSFWorkbook();

            HSSFCellStyle style = (HSSFCellStyle)ewb.CreateCellStyle();
            HSSFFont font = (HSSFFont)ewb.CreateFont();
            font.Color = HSSFColor.Red.Index;//设置字体颜色
            style.SetFont(font);


            // Rows come from the same sheet index as the import, where order N is sheet row N and
            // row 0 is the header.
            ISheet sheet = workbook.GetSheetAt(pubWindow.importInfo.model.SheetNo);
            ISheet emptySheet = ewb.CreateSheet();
            var firstRow = sheet.GetRow(0);

            IRow firstEmptyRow = emptySheet.CreateRow(0);
            var firstEmptyCell = firstEmptyRow.CreateCell(0);
            firstEmptyCell.SetCellValue("提示");

            // Header cells are copied one column to the right, after the message column.
            for (int j = 0; j < firstRow.LastCellNum; j++)
            {
                var firstCell = firstRow.GetCell(j);
                firstEmptyCell = firstEmptyRow.CreateCell(j + 1);
                if (firstCell != null)
                {
                    firstEmptyCell.SetCellType(firstCell.CellType);
                    firstEmptyCell.SetCellValue(firstCell.StringCellValue);
                }


            }


            int emptyindex = 1;
            IRow emptyRow = firstEmptyRow;

            foreach (int key in pubWindow.importInfo.ShowImportList.Keys)
            {
                // Number of sheet rows this customer stands for.
                int count = 1;
                JObject customerobj = pubWindow.importInfo.ShowImportList[key];

                // More than one contact means the customer was built from several merged rows.
                if (customerobj.ContainsKey("linkMans") && ((JArray)customerobj["linkMans"]).Count > 1)
                {
                    count = ((JArray)customerobj["linkMans"]).Count;
                    foreach (JObject linkmanobj in (JArray)customerobj["linkMans"])
                    {


                        // Each contact row is copied with the customer's message and state, so a
                        // failed customer lists all of its contact rows.
                        if (ConType.ToInt32(customerobj[primaryState]) == -1)
                        {
                            var row = sheet.GetRow(ConType.ToInt32(linkmanobj[primaryOrder]));
                            emptyRow = emptySheet.CreateRow(emptyindex);
                            var emptyCell = emptyRow.CreateCell(0);
                            emptyCell.SetCellValue(ConType.ToStr(customerobj[errorMsgField]));
                            emptyCell.CellStyle = style;

                            for (int j = 0; j < row.LastCellNum; j++)
                            {
                                var cell = row.GetCell(j);
                                emptyCell = emptyRow.CreateCell(j + 1);
                                if (cell != null)
                                {
                                    emptyCell.SetCellType(cell.CellType);
                                    // Only string, numeric and boolean values are copied; cells of
                                    // other types keep their type but no value.
                                    switch (cell.CellType)
                                    {
                                        case CellType.String:
                                            emptyCell.SetCellValue(cell.StringCellValue);
                                            break;
                                        case CellType.Numeric:
                                            emptyCell.SetCellValue(cell.NumericCellValue);
                                            break;
                                        case CellType.Boolean:
                                            emptyCell.SetCellValue(cell.BooleanCellValue);
                                            break;
                                    }
                                }

                            }
                            emptyindex++;
                            excelErrorCount += 1;

                        }
                        else if (ConType.ToInt32(customerobj[primaryState]) == 1)
                        {
                            successcount++;
                        }
                    }

                    // Per-customer totals: any state other than -1, including 0, counts as a
                    // successful customer here.
                    if (ConType.ToInt32(customerobj[primaryState]) == -1)
                    {
                        errorcount++;
                    }
                    else
                    {
                        dataSuccessCount += 1;

                    }
                }
                else
                {
                    if (ConType.ToInt32(customerobj[primaryState]) == -1)
                    {
                        var row = sheet.GetRow(ConType.ToInt32(customerobj[primaryOrder]));
                        emptyRow = emptySheet.CreateRow(emptyindex);
                        var emptyCell = emptyRow.CreateCell(0);
                        emptyCell.SetCellValue(ConType.ToStr(customerobj[errorMsgField]));
                        emptyCell.CellStyle = style;

                        for (int j = 0; j < row.LastCellNum; j++)
                        {
                            var cell = row.GetCell(j);
                            emptyCell = emptyRow.CreateCell(j + 1);
                            if (cell != null)
                            {
                                emptyCell.SetCellType(cell.CellType);
                                switch (cell.CellType)
                                {
                                    case CellType.String:
                                        emptyCell.SetCellValue(cell.StringCellValue);
                                        break;
                                    case CellType.Numeric:
                                        emptyCell.SetCellValue(cell.NumericCellValue);
                                        break;
                                    case CellType.Boolean:
                                        emptyCell.SetCellValue(cell.BooleanCellValue);
                                        break;
                                }
                            }

                        }
                        emptyindex++;

                        errorcount++;
                        // count is 1 in this branch, because the customer has one contact or none.
                        excelErrorCount += count;
                    }
                    else if (ConType.ToInt32(customerobj[primaryState]) == 1)
                    {
                        dataSuccessCount += 1;
                        successcount += count;
                    }
                }


            }
            // The source workbook is needed only for reading rows, so it is closed before the log
            // is saved.
            workbook.Close();
            if (emptyindex > 1)
            {
                // Columns are sized by the cell count of the last row written.
                for (int i = 0; i < emptyRow.LastCellNum; i++)
                {
                    emptySheet.AutoSizeColumn(i);
                }

                string logfolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Import", "Customers", "Log");
                if (!Directory.Exists(logfolder))
                {
                    Directory.CreateDirectory(logfolder);
                }
                // The previous log of this session is deleted, so only the latest one remains.
                if (!string.IsNullOrEmpty(pubWindow.importInfo.ImportLogFileName))
                {
                    Utils.DeleteFile(pubWindow.importInfo.ImportLogFileName);
                }
                // The name is a timestamp to the second, and CreateNew below fails if a file with
                // that name already exists.
                pubWindow.importInfo.ImportLogFileName = DateTime.Now.ToString("yyyyMMddHHmmss") + ".xls";
                logfilename = Path.Combine(logfolder, pubWindow.importInfo.ImportLogFileName);

                using (FileStream fs = new FileStream(logfilename, FileMode.CreateNew, FileAccess.Write))
                {
                    ewb.Write(fs);
                }


            }

            ewb.Close();
            // TotalCount counts sheet rows imported or failed, not customers.
            pubWindow.importInfo.model.TotalCount = successcount + excelErrorCount;
            pubWindow.importInfo.model.SuccessCount = successcount;

            return logfilename;


        }


        /// <summary>
        /// Posts the counts, the merged records, and the company and creator ids for the completion
        /// message. errormsg is set when the server refuses or the call throws.
        /// </summary>
        void SendMsg(ImportLogInfo model, int successcount, int errorcount, Dictionary<int, List<CustomersInfo>> dic, out string errormsg)
        {
            errormsg = string.Empty;
            try
            {
                string url = Constant.Web2Url + "/Api/NewClient/Import/SendMsg.aspx?uids=" + window.userIdSec;
                Dictionary<string, string> postdata = new Dictionary<string, string>();
                postdata.Add("successcount", ConType.ToStr(successcount));
                postdata.Add("errorcount", ConType.ToStr(errorcount));
                postdata.Add("dic", JsonConvert.SerializeObject(dic));
                postdata.Add("model", JsonConvert.SerializeObject(new { companyid = model.CompanyID, createuserid = model.CreateUserID }));
                ResponseUrlInfo responseInfo = JsonConvert.DeserializeObject<ResponseUrlInfo>(Utils.Post(url, postdata));
                if (!responseInfo.st)
                {
                    errormsg = responseInfo.errormsg;

                }
            }
            catch (Exception ex)
            {
                errormsg = ex.Message;
            }
        }

        /// <summary>
        /// Same as SendMsg without the counts; ReImport uses it for a single object.
        /// </summary>
        void SendMsgSimple(Dictionary<int, List<CustomersInfo>> dic, out string errormsg)
        {
            errormsg = string.Empty;
            try
            {
                string url = Constant.Web2Url + "/Api/NewClient/Import/SendMsgSimple.aspx?uids=" + window.userIdSec;
                Dictionary<string, string> postdata = new Dictionary<string, string>();
                postdata.Add("dic", JsonConvert.SerializeObject(dic));
                postdata.Add("model", JsonConvert.SerializeObject(new { companyid = pubWindow.importInfo.model.CompanyID, createuserid = pubWindow.importInfo.model.CreateUserID }));
                ResponseUrlInfo responseInfo = JsonConvert.DeserializeObject<ResponseUrlInfo>(Utils.Post(url, postdata));
                if (!responseInfo.st)
                {
                    errormsg = responseInfo.errormsg;

                }
            }
            catch (Exception ex)
            {
                errormsg = ex.Message;
            }
        }



        /// <summary>
        /// Applies the DataRow overload of SetErrorRowMsg to each row.
        /// </summary>
        void SetErrorRowListMsg(DataRow[] rows, string filedText, string excelFieldText, string errorMsg)
        {

            foreach (DataRow row in rows)
            {
                SetErrorRowMsg(row, filedText, excelFieldText, errorMsg);
            }

        }

        /// <summary>
        /// Formats one message on the row and comma-joins it with any earlier text: plain when both
        /// labels are empty, [label]msg when they are equal, and [field→header]msg otherwise. It
        /// then moves the message to the customer object in ImportList, mirrors it to
        /// ShowImportList, and clears the row. The customer is found by the order directly or, for
        /// a merged row, by searching for the customer whose linkMans holds that order. Text
        /// already contained in the customer's message is not appended again, so two merged rows
        /// missing the same field add one entry. A row matched by neither path keeps its message.
        /// </summary>
        void SetErrorRowMsg(DataRow item, string filedText, string excelFieldText, string errorMsg)
        {


            int rowIndex = ConType.ToInt32(item[primaryOrder]);
            if (string.IsNullOrEmpty(filedText) && string.IsNullOrEmpty(excelFieldText))
            {
                item[errorMsgField] = item[errorMsgField] + (string.IsNullOrEmpty(ConType.ToStr(item[errorMsgField])) ? "" : ",") + errorMsg;
            }
            else if (filedText == excelFieldText)
            {
                item[errorMsgField] = item[errorMsgField] + (string.IsNullOrEmpty(ConType.ToStr(item[errorMsgField])) ? "" : ",") + "[" + filedText + "]" + errorMsg;
            }
            else
            {
                item[errorMsgField] = item[errorMsgField] + (string.IsNullOrEmpty(ConType.ToStr(item[errorMsgField])) ? "" : ",") + "[" + filedText + "→" + excelFieldText + "]" + errorMsg;
            }

            if (pubWindow.importInfo.ImportList.ContainsKey(rowIndex))
            {
                string errstr = ConType.ToStr(pubWindow.importInfo.ImportList[rowIndex][errorMsgField]);
                if (errstr.IndexOf(ConType.ToStr(item[errorMsgField])) == -1)
                {
                    pubWindow.importInfo.ImportList[rowIndex][errorMsgField] = (string.IsNullOrEmpty(errstr) ? "" : errstr + ",") + ConType.ToStr(item[errorMsgField]);
                    pubWindow.importInfo.ShowImportList[rowIndex][errorMsgField] = pubWindow.importInfo.ImportList[rowIndex][errorMsgField];
                }
                item[errorMsgField] = string.Empty;
            }
            else
            {
                // A merged linkman's order is not an ImportList key, so the search looks for the
                // customer that holds a linkman with that order.
                JObject value = pubWindow.importInfo.ImportList.Values.FirstOrDefault(x => ((JArray)x["linkMans"]).Any(o => ConType.ToInt32(o[primaryOrder]) == rowIndex));

                if (value != null)
                {
                    rowIndex = ConType.ToInt32(value[primaryOrder]);
                    string errstr = ConType.ToStr(pubWindow.importInfo.ImportList[rowIndex][errorMsgField]);
                    if (errstr.IndexOf(ConType.ToStr(item[errorMsgField])) == -1)
                    {
                        pubWindow.importInfo.ImportList[rowIndex][errorMsgField] = (string.IsNullOrEmpty(errstr) ? "" : errstr + ",") + ConType.ToStr(item[errorMsgField]);
                        pubWindow.importInfo.ShowImportList[rowIndex][errorMsgField] = pubWindow.importInfo.ImportList[rowIndex][errorMsgField];
                    }
                    item[errorMsgField] = string.Empty;
                }
            }
        }

        /// <summary>
        /// Appends the formatted message to the object itself, using the same three label formats
        /// as the DataRow overload. When the object's order is an ImportList key, the grid entry
        /// then takes the ImportList entry's message. For a linkman that shares its customer's
        /// order, this copy happens before the caller appends the linkman's text to the customer.
        /// </summary>
        void SetErrorRowMsg(JObject obj, string filedText, string excelFieldText, string errorMsg)
        {
            if (string.IsNullOrEmpty(filedText) && string.IsNullOrEmpty(excelFieldText))
            {
                // ?. avoids an exception when the key is missing.
                obj[errorMsgField] = obj[errorMsgField]?.ToString() + (string.IsNullOrEmpty(ConType.ToStr(obj[errorMsgField])) ? "" : ",") + errorMsg;
            }
            else if (filedText == excelFieldText)
            {
                obj[errorMsgField] = obj[errorMsgField]?.ToString() + (string.IsNullOrEmpty(ConType.ToStr(obj[errorMsgField])) ? "" : ",") + "[" + filedText + "]" + errorMsg;

            }
            else
            {
                obj[errorMsgField] = obj[errorMsgField]?.ToString() + (string.IsNullOrEmpty(ConType.ToStr(obj[errorMsgField])) ? "" : ",") + "[" + filedText + "→" + excelFieldText + "]" + errorMsg;
            }
            //合并到其他客户行的联系人不在列表中，其错误随所在行显示
            if (pubWindow.importInfo.ImportList.ContainsKey(ConType.ToInt32(obj[primaryOrder])))
                pubWindow.importInfo.ShowImportList[ConType.ToInt32(obj[primaryOrder])][errorMsgField] = pubWindow.importInfo.ImportList[ConType.ToInt32(obj[primaryOrder])][errorMsgField];
        }
        /// <summary>
        /// Fetches the user field settings for table 39 as a DataView. On failure the view is left
        /// as a new, empty DataView and errormsg is set.
        /// </summary>
        void GetDataView(out DataView userDv, out string errormsg)
        {
            userDv = new DataView();

            errormsg = string.Empty;
            try
            {
                ResponseUrlInfo urlInfo = JsonConvert.DeserializeObject<ResponseUrlInfo>(Utils.Get(Constant.Web2Url + "/Api/NewClient/Import/GetUserDv.aspx?uids=" + window.userIdSec + "&tableid=39"));
                if (urlInfo.st)
                {
                    DataTable userDt = JsonHelpers.JsonToDataTable(JsonConvert.SerializeObject(urlInfo.data));
                    userDv = userDt.DefaultView;

                }
                else
                {
                    errormsg = urlInfo.errormsg;
                }
            }
            catch (Exception ex)
            {
                errormsg = ex.Message;
            }
        }

        /// <summary>
        /// Fetches one user's information as a JObject, or returns null with errormsg set on
        /// failure. It is static, so no instance or window is needed; the caller supplies uids.
        /// </summary>
        public static JObject GetUserModel(int userid, string uids, out string errormsg)
        {
            errormsg = string.Empty;
            try
            {
                ResponseUrlInfo urlInfo = JsonConvert.DeserializeObject<ResponseUrlInfo>(Utils.Get($"{Constant.Web2Url}/Api/Users/GetUserInfoNew.aspx?uids={uids}&uid={userid}"));
                if (urlInfo.st)
                {
                    return JsonConvert.DeserializeObject<JObject>(JsonConvert.SerializeObject(urlInfo.data));
                }
                else
                {
                    errormsg = urlInfo.errormsg;
                }
            }
            catch (Exception ex)
            {
                errormsg = ex.Message;
            }
            return null;


        }
    }
}
