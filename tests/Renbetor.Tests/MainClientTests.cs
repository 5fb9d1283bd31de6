/*
 * Runs the main client's code that needs no open window against real files, a SQLite database and
 * loopback servers. It covers spreadsheet and Word template reading, region codes, text and type
 * conversions, JSON and XML tables, the print, call-record and file-transfer queues, settings and
 * login files, and socket handling. Facts that need a network peer start a local HTTP server
 * through TestSetup.StartHttp and point a static API address such as Constant.NetDiskApi or
 * Constant.Web2Url at it before calling the code under test. Window and bridge objects are made
 * without running their constructors, and private members are reached through reflection. The
 * collection attribute makes xUnit run these facts one after another with any other class in the
 * "launcher" collection.
 */
using BrariTia;
using BrariTia.Base;
using BrariTia.Call;
using BrariTia.ClientEnum;
using BrariTia.Entity;
using BrariTia.Helper;
using BrariTia.Manage;
using BrariTia.Manage.Import;
using BrariTia.Services;
using Newtonsoft.Json;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Xunit;

namespace Renbetor.Tests
{
    /// <summary>002 BrariTia, the main client: the code that runs without WPF. Its SQLite file is in the tests' base directory.</summary>
    [Collection("launcher")]
    public class MainClientTests
    {
        /// <summary>
        /// Builds a workbook in memory with the caller's fill action and writes it to import.xlsx
        /// inside a fresh folder, so every call gets its own path and no file is shared between
        /// facts.
        /// </summary>
        private static string NewXlsx(Action<XSSFWorkbook> fill)
        {
            string path = Path.Combine(TestSetup.NewFolder("xlsx"), "import.xlsx");
            XSSFWorkbook workbook = new XSSFWorkbook();
            fill(workbook);
            using (FileStream fs = File.Create(path))
                workbook.Write(fs);
            return path;
        }

        [Fact]
        public void An_import_sheet_is_read_without_its_blank_rows_and_a_gap_in_the_header_is_refused()
        {
            // The good sheet has a header in row 0, a data row, a row of empty strings, a second
            // data row and a formula row.
            string good = NewXlsx(w =>
            {
                var sheet = w.CreateSheet("客户");
                var header = sheet.CreateRow(0);
                header.CreateCell(0).SetCellValue("姓名");
                header.CreateCell(1).SetCellValue("手机");
                var row = sheet.CreateRow(1);
                row.CreateCell(0).SetCellValue("张三");
                row.CreateCell(1).SetCellValue("13812345678");
                // The empty row must be dropped: the expected names come back as three consecutive
                // rows with no gap.
                var blank = sheet.CreateRow(2);
                blank.CreateCell(0).SetCellValue("");
                blank.CreateCell(1).SetCellValue("");
                var last = sheet.CreateRow(3);
                last.CreateCell(0).SetCellValue("李四");
                // A row of formulas keeps their results.
                var formulas = sheet.CreateRow(4);
                formulas.CreateCell(0).SetCellFormula("\"王\"&\"五\"");
                formulas.CreateCell(1).SetCellFormula("1+2");
                // EvaluateAll stores each formula's result in the cell, so the reader can return
                // the joined text and 3 from the saved file.
                w.GetCreationHelper().CreateFormulaEvaluator().EvaluateAll();
            });
            // An empty error string marks a successful read.
            DataTable dt = NPOIHelper.ReadExcelAsTableNPOI(good, 0, false, out string error);
            Assert.Equal("", error);
            // Take(2) limits the check to the two header columns.
            Assert.Equal(new[] { "姓名", "手机" }, dt.Columns.Cast<DataColumn>().Take(2).Select(c => c.ColumnName));
            Assert.Equal(new[] { "张三", "李四", "王五" }, dt.Rows.Cast<DataRow>().Select(r => r["姓名"].ToString()));
            // The formula 1+2 in the third kept row reads back as the text "3".
            Assert.Equal("3", dt.Rows[2]["手机"].ToString());

            // Header cells at columns 0 and 2 leave column 1 blank, so the reader must return null
            // and report the gap as column 2, counting from one.
            string gap = NewXlsx(w =>
            {
                var header = w.CreateSheet("客户").CreateRow(0);
                header.CreateCell(0).SetCellValue("姓名");
                header.CreateCell(2).SetCellValue("手机");
            });
            Assert.Null(NPOIHelper.ReadExcelAsTableNPOI(gap, 0, false, out error));
            Assert.Contains("第【2】的标题列为空", error);
        }

        [Fact]
        public void A_birthday_turns_into_its_lunar_date()
        {
            ChineseCalendarInfo calendar = new ChineseCalendarInfo();
            // The Gregorian date is expected to come back as the lunar year, month and day packed
            // into a DateTime: here the first day of the first month of 2024.
            Assert.Equal(new DateTime(2024, 1, 1), calendar.GetYdataBydata(new DateTime(2024, 2, 10)));
            // 2023 has a leap second month: 2023-04-20 is the first day of the third month.
            Assert.Equal(new DateTime(2023, 3, 1), calendar.GetYdataBydata(new DateTime(2023, 4, 20)));
        }

        [Fact]
        public void A_region_name_finds_its_code_level_by_level()
        {
            // Codes grow by level: two digits for the province, three more for the city and three
            // more for the district, so 44 → 44001 → 44001002.
            var dic = new Dictionary<string, string>
            {
                { "11", "北京市" }, { "11001", "北京市" }, { "11001001", "朝阳区" },
                { "44", "广东省" }, { "44001", "广州市" }, { "44001002", "天河区" }, { "44002", "恩平市" },
                { "52", "贵州省" }, { "52003", "黔东南苗族侗族自治州" }, { "52003001", "凯里市" }
            };
            Assert.Equal("44001002", MultilevelFileManage.GetCityCode("广东省-广州市-天河区", dic));
            // The same names with no separators resolve to the same code.
            Assert.Equal("44001002", MultilevelFileManage.GetCityCode("广东省广州市天河区", dic));
            // A province name without its suffix still matches the first level.
            Assert.Equal("11001001", MultilevelFileManage.GetCityCode("北京-朝阳区", dic));
            Assert.Equal("52003001", MultilevelFileManage.GetCityCode("贵州省-黔东南苗族侗族自治州-凯里市", dic));
            // A city that is not in the table falls back to the province code padded with zeros to
            // eight digits: 44 becomes 44000000.
            Assert.Equal("44000000", MultilevelFileManage.GetCityCode("广东省-深圳市", dic));
        }

        [Fact]
        public void Import_text_rules_for_phones_lengths_and_html()
        {
            // Full-width digits are first turned into ASCII ones, then the country code, spaces
            // and dashes are stripped, leaving the eleven-digit number.
            Assert.Equal("13812345678", Utils.MobilePhoneFilter(Utils.SBCCaseToNumberic("+86 １３８-1234-5678")));
            Assert.True(UtilsCheck.IsMobilePhone(Utils.PhoneFilter("138 1234 5678")));
            // A ten-digit number starting with 2 is not a mobile number.
            Assert.False(UtilsCheck.IsMobilePhone("2381234567"));
            Assert.True(UtilsCheck.IsNum("-12.5"));
            Assert.False(UtilsCheck.IsNum("12a"));
            // Each Chinese character counts as two: two letters plus two characters give 6.
            Assert.Equal(6, Utils.StringLen("ab客户"));
            // Tags are removed and the &amp; entity is decoded.
            Assert.Equal("a & b", Utils.ClearHtml("<p>a &amp; <b>b</b></p>"));
            // 2023 is not a leap year, so February has 28 days.
            Assert.Equal(28, Utils.Date.HowMonthDay(2023, 2));
        }

        [Fact]
        public void Conversions_and_json_tables()
        {
            // An enum converts through its underlying value, which is 3 for Success.
            Assert.Equal(3, ConType.ToInt32(PrintStatusEnum.Success));
            Assert.Equal(0, ConType.ToInt32(DBNull.Value));
            Assert.Equal(12, ConType.ToInt32("12"));
            Assert.Equal("", ConType.ToStr(null));
            Assert.True(ConType.ToBoolean("True"));
            // An unparsable date gives Constant.DefaultTime instead of throwing.
            Assert.Equal(Constant.DefaultTime, ConType.ToDateTime("not a date"));
            // Only the trailing suffix is cut.
            Assert.Equal("黔东南苗族侗族", ConType.TrimEnd("黔东南苗族侗族自治州", "自治州"));

            DataTable dt = new DataTable();
            dt.Columns.Add("name");
            dt.Columns.Add("count", typeof(int));
            dt.Rows.Add("甲", 2);
            // The second name holds a quote, a backslash and a newline to test escaping both ways.
            dt.Rows.Add("引\"号\\\n", 3);
            // This is a round trip through the array form; the int column comes back as the text
            // "2".
            DataTable back = JsonHelpers.JsonToDataTable(JsonHelpers.DataTableToJson_Array(dt));
            Assert.Equal("甲", back.Rows[0]["name"].ToString());
            Assert.Equal("2", back.Rows[0]["count"].ToString());
            // Quotes and line breaks come back; a backslash comes back as '/'.
            Assert.Equal("引\"号/\n", back.Rows[1]["name"].ToString());
            dt.TableName = "t";
            // The object form is keyed by TableName and keeps the backslash intact, unlike the
            // array form.
            Assert.Equal("引\"号\\\n", Newtonsoft.Json.Linq.JObject.Parse(JsonHelpers.DataTableToJson(dt))["t"][1]["name"].ToString());
            // Property a of the dynamic object is picked out and serialised back to JSON.
            Assert.Equal("{\"b\":1}", JsonHelpers.Dynamic.CheckDynamicFieldToJson(JsonHelpers.Dynamic.ToDynamic("{\"a\":{\"b\":1}}"), "a"));

            // Tables to XML text and files, which read back.
            Assert.StartsWith("<DocumentElement>", XMLHelpers.ConvertDataTableToXML(dt));
            string xmlFile = Path.Combine(TestSetup.NewFolder("xml"), "t.xml");
            // The file is written and then read back, and the first row's name survives.
            Assert.True(XMLHelpers.CDataToXmlFile(dt, xmlFile));
            Assert.Equal("甲", XMLHelpers.CXmlFileToDataTable(xmlFile).Rows[0]["name"].ToString());
        }

        [Fact]
        public void The_print_queue_counts_and_pages_by_status()
        {
            // InitTable prepares the table first; ClearPrintList then removes jobs of company 901,
            // user 1 that other facts left in the shared database, so the counts start from zero.
            PrintService.InitTable();
            PrintService.ClearPrintList(901, 1);
            foreach (int i in Enumerable.Range(1, 3))
                PrintService.AddPrintInfo(new PrintInfo { CompanyID = 901, UserID = 1, IndexID = i, IndexTitle = "单" + i, PrintStatus = PrintStatusEnum.Waiting });
            var list = PrintService.GetAllPrintList(901, 1);
            // Failing the first of three waiting jobs leaves total 3, waiting 2 and fail 1.
            PrintService.UpdatePrintStatus(list[0].PrintListID, PrintStatusEnum.Fail, "缺纸");
            PrintService.GetPrintCountInfo(901, 1, out int total, out int waiting, out _, out int fail, out _, out _);
            Assert.Equal(3, total);
            Assert.Equal(2, waiting);
            Assert.Equal(1, fail);
            Assert.Equal(2, PrintService.GetPrintList(901, 1, 2, 1).Count);
        }

        [Fact]
        public void The_page_queues_pauses_continues_and_clears_print_jobs_of_the_logged_in_user()
        {
            PrintService.InitTable();
            // No constructor runs, so no WPF window opens; only the company and user fields are
            // set.
            var window = (MainWindow)RuntimeHelpers.GetUninitializedObject(typeof(MainWindow));
            // A random company id keeps this fact's jobs apart from rows left by other facts in
            // the same database.
            window.companyId = new Random().Next(100000, 900000);
            window.userId = 5;
            // The bridge takes the logged-in company and user from ShowWindow.MainWindow.
            ShowWindow.MainWindow = window;
            var bridge = new ScriptCallbackManager("", "");
            bridge.AddPrintInfo("{\"IndexID\":1,\"IndexTitle\":\"单1\"}");
            // This job sends CompanyID 1, yet the next line expects both jobs under the window's
            // company, so the page's value must be replaced.
            bridge.AddPrintInfo("{\"IndexID\":2,\"IndexTitle\":\"单2\",\"CompanyID\":1}");
            var list = PrintService.GetAllPrintList(window.companyId.Value, 5);
            Assert.Equal(new[] { 1, 2 }, list.Select(x => x.IndexID));
            Assert.Equal(2, bridge.GetPrintPreCount(list[1].PrintListID));
            bridge.UpdatePrintStatus(list[0].PrintListID, (int)PrintStatusEnum.Printing, "");
            // Pausing leaves the job that is already Printing alone and pauses only the waiting
            // one.
            bridge.PausePrintList();
            Assert.Equal(new[] { PrintStatusEnum.Printing, PrintStatusEnum.Pause }, PrintService.GetAllPrintList(window.companyId.Value, 5).Select(x => x.PrintStatus));
            // Continuing puts the paused job back to Waiting.
            bridge.ContinuePrintList();
            Assert.Equal(PrintStatusEnum.Waiting, PrintService.GetAllPrintList(window.companyId.Value, 5)[1].PrintStatus);
            // Clearing removes every job of this company and user.
            bridge.ClearPrintList();
            Assert.Empty(PrintService.GetAllPrintList(window.companyId.Value, 5));
        }

        [Fact]
        public void A_recording_is_uploaded_once_and_a_phone_call_recording_waits_for_the_phone()
        {
            BTCallerService.InitTable();
            var uploads = new List<string>();
            // Every upload body is kept so the test can count how often each recording was sent;
            // the reply reports success with a file id.
            Constant.NetDiskApi = TestSetup.StartHttp((request, body) =>
            {
                lock (uploads)
                    uploads.Add(body);
                return Encoding.UTF8.GetBytes("{\"st\":true,\"data\":\"f-9\"}");
            });
            // Two random ids: pid stays a Bluetooth call, while phonePid is switched to the
            // phone's own recording below.
            int pid = new Random().Next(100000, 900000), phonePid = pid + 1;
            foreach (int id in new[] { pid, phonePid })
            {
                BTCallerService.InsertRecord(new BlueToothCallRecord { pid = id, tel = "13812345678", callInfo = "{}", callOutMode = CallOutMode.BluetoothCall });
                // Each record is ended with 30 seconds of talk and given its recording file name.
                BTCallerService.UpdateCallStatus(id, CallStatus.CallEnd, DateTime.Now, 30);
                BTCallerService.AddRecordFile(id, "dialout_" + id + ".mp3");
            }
            // After the switch to mode 1, the record must wait for the phone's file instead of
            // being uploaded from the computer.
            BTCallerService.SwitchCallMode(phonePid, 1);
            // The computer's recording for pid is placed under Record/<today>/<pid>-over.mp3 in
            // the base directory.
            string recording = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"Record/{DateTime.Now:yyyyMMdd}/{pid}-over.mp3");
            Directory.CreateDirectory(Path.GetDirectoryName(recording));
            File.WriteAllText(recording, "voice");
            // A new recording waits three whole seconds before it is picked up.
            Thread.Sleep(4000);
            // The second pass must not send pid again, so the recording is uploaded exactly once.
            CallRecordrHelper.getInstance(null).UploadRecordFiles();
            CallRecordrHelper.getInstance(null).UploadRecordFiles();

            // The body carries both the stored file name and the file's content "voice".
            Assert.Single(uploads, body => body.Contains("dialout_" + pid + ".mp3") && body.Contains("voice"));
            Assert.DoesNotContain(uploads, body => body.Contains("dialout_" + phonePid));
            Assert.Equal(CallStatus.RecordUpload, BTCallerService.GetModel(pid).status);
            // The phone record instead gets one entry in its mobile file history.
            Assert.Single(BTCallerService.GetMobileFileHistory(phonePid));
        }

        [Fact]
        public void A_call_record_goes_from_waiting_to_connected_to_ended_and_its_recording_is_queued()
        {
            BTCallerService.InitTable();
            int pid = new Random().Next(100000, 900000);
            // A new record starts as Waiting.
            BTCallerService.InsertRecord(new BlueToothCallRecord { pid = pid, tel = "13812345678", callInfo = "{}", callOutMode = CallOutMode.BluetoothCall });
            Assert.Equal(CallStatus.Waiting, BTCallerService.GetModel(pid).status);
            BTCallerService.UpdateCallStatus(pid, CallStatus.CallConn, DateTime.Now);
            Assert.Equal(CallStatus.CallConn, BTCallerService.GetModel(pid).status);
            // Ending the call stores its talk time, 65 seconds.
            BTCallerService.UpdateCallStatus(pid, CallStatus.CallEnd, DateTime.Now, 65);
            BlueToothCallRecord ended = BTCallerService.GetModel(pid);
            Assert.Equal(CallStatus.CallEnd, ended.status);
            Assert.Equal(65, ended.callTime);

            // A call that began the day before keeps its recording path.
            SQLiteHelper.ExecuteNonQuery("update BlueToothCallRecord set recordPath=@p where pid=@pid", new System.Data.SQLite.SQLiteParameter("@p", "Record/20000101/" + pid + "-over.mp3"), new System.Data.SQLite.SQLiteParameter("@pid", pid));
            // An empty file name makes AddRecordFile take the stored recordPath, whose folder
            // names an older day, instead of building one for today.
            BTCallerService.AddRecordFile(pid, "");
            Assert.Equal("Record/20000101/" + pid + "-over.mp3", SQLiteHelper.ExecuteScalar("select filePath from files where refid=@pid", new System.Data.SQLite.SQLiteParameter("@pid", pid)));
            // A new recording waits three seconds before it is picked up for upload.
            Assert.DoesNotContain(BTCallerService.GetToBeExecFileList(0), f => f.refid == pid);
        }

        [Fact]
        public void The_upload_target_setting_is_saved_and_read_back()
        {
            // An empty string back means the save succeeded.
            Assert.Equal("", ConfigHelper.SaveUploadSetting(new UpLoadConfigInfo { SelectUploadTargetInfo = new ClientInfo { id = 3, name = "私有云", key = "k3" } }));
            Assert.Equal("k3", ConfigHelper.GetConfig().UpLoadConfig.SelectUploadTargetInfo.key);
        }

        [Fact]
        public void The_saved_login_is_shared_with_the_launcher()
        {
            // The login cache is a file in the base directory holding the token, a dash and this
            // machine's UUID; both the client and the launcher read the token from it.
            string cache = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Web.Cache.dll");
            File.WriteAllText(cache, "tk1-" + PubManage.GetUUID());
            Assert.Equal("tk1", PubManage.GetLoginToken());
            Assert.Equal("tk1", TelroVel.Utils.GetLoginToken());
            // After the cache is deleted, the token reads as empty.
            PubManage.DeleteCache();
            Assert.Equal("", PubManage.GetLoginToken());
        }

        [Fact]
        public void The_transfer_list_keeps_status_and_order_and_drops_deleted_rows()
        {
            FileService.InitTable();
            string path = Path.Combine(TestSetup.NewFolder("list"), "a.txt");
            // The first row is one minute older than the second.
            int first = FileService.AddFile(new FilesInfo { upOrDown = 2, fileName = "a.txt", filePath = path, createtime = DateTime.Now.AddMinutes(-1) });
            int second = FileService.AddFile(new FilesInfo { upOrDown = 2, fileName = "b.txt", filePath = path + "b", createtime = DateTime.Now });
            FileService.UpdateFileStatus(first, FileStatus.Pause, "");
            Assert.Equal(FileStatus.Pause, FileService.GetFile(first).fileStatus);
            var shown = FileUpDownHelper.GetShowFileList(2, 20).Where(f => f.id == first || f.id == second).Select(f => f.id).ToList();
            // The list is newest first, so second comes before first.
            Assert.Equal(new[] { second, first }, shown);
            // A row marked Delete is hidden from the list, while DeleteFile removes the row, so
            // GetFile returns null.
            FileService.UpdateFileStatus(second, FileStatus.Delete, "");
            Assert.DoesNotContain(FileUpDownHelper.GetShowFileList(2, 20), f => f.id == second);
            FileService.DeleteFile(first);
            Assert.Null(FileService.GetFile(first));
        }

        [Fact]
        public void A_queued_upload_reaches_the_net_disk_and_a_refused_one_keeps_its_error()
        {
            FileService.InitTable();
            var received = new List<string>();
            // The server records each request path; it refuses a body containing "refuse me" with
            // an error message and gives the file id f-77 to any other.
            string api = TestSetup.StartHttp((request, body) =>
            {
                lock (received)
                    received.Add(request.Url.AbsolutePath);
                return Encoding.UTF8.GetBytes(body.Contains("refuse me") ? "{\"st\":false,\"errormsg\":\"空间不足\"}" : "{\"st\":true,\"data\":\"f-77\"}");
            });
            Constant.NetDiskApi = api;

            FileUpDownHelper helper = FileUpDownHelper.getInstance(null);
            string folder = TestSetup.NewFolder("upload");
            File.WriteAllText(Path.Combine(folder, "ok.txt"), "contract");
            File.WriteAllText(Path.Combine(folder, "no.txt"), "refuse me");
            // AddUpload returns the row id while the upload runs in the background, hence the poll
            // below.
            int ok = helper.AddUpload(Path.Combine(folder, "ok.txt"), false);
            int no = helper.AddUpload(Path.Combine(folder, "no.txt"), false);
            // Polls at most 100 times at 100 ms, about ten seconds, until ok reaches Down or later
            // and no has left None and Runing.
            for (int i = 0; i < 100 && (FileService.GetFile(ok).fileStatus < FileStatus.Down || FileService.GetFile(no).fileStatus == FileStatus.None || FileService.GetFile(no).fileStatus == FileStatus.Runing); i++)
                Thread.Sleep(100);

            FilesInfo done = FileService.GetFile(ok);
            // On failure, the message shows the status and error the row was left with.
            Assert.True(done.fileStatus == FileStatus.Down, done.fileStatus + " " + done.errormsg);
            Assert.Equal("f-77", done.url);
            // exSize holds the bytes sent: "contract" is 8 bytes.
            Assert.Equal(8, done.exSize);
            FilesInfo failed = FileService.GetFile(no);
            Assert.Equal(FileStatus.Error, failed.fileStatus);
            Assert.Equal("空间不足", failed.errormsg);
            Assert.Contains("/FileUpload2/UploadFile", received);

            // The direct upload call returns the file id at once, with an empty message.
            Assert.Equal("f-77", helper.UploadCloudFilePub(Path.Combine(folder, "ok.txt"), "模板.docx", 0, 0, true, out string message, "", 0, 0));
            Assert.Equal("", message);
        }

        [Fact]
        public void A_paused_upload_continues_once_the_queue_is_started_again()
        {
            FileService.InitTable();
            // The server accepts every upload with the file id f-5.
            Constant.NetDiskApi = TestSetup.StartHttp((request, body) => Encoding.UTF8.GetBytes("{\"st\":true,\"data\":\"f-5\"}"));
            string path = Path.Combine(TestSetup.NewFolder("continue"), "paused.txt");
            File.WriteAllText(path, "paused");
            // The row starts paused, as a stopped upload in the list would be.
            int id = FileService.AddFile(new FilesInfo { upOrDown = 1, fileStatus = FileStatus.Pause, fileName = "paused.txt", filePath = path, createtime = DateTime.Now });
            // "继续" writes Runing; the main window's timer starts the queue.
            FileService.UpdateFileStatus(id, FileStatus.Runing, "");
            FileUpDownHelper.getInstance(null).Start();
            // Polls for about ten seconds until the queue has finished the row.
            for (int i = 0; i < 100 && FileService.GetFile(id).fileStatus != FileStatus.Down; i++)
                Thread.Sleep(100);
            Assert.Equal("f-5", FileService.GetFile(id).url);
        }

        [Fact]
        public void A_page_download_keeps_one_row_with_its_size_and_received_bytes()
        {
            FileService.InitTable();
            string path = Path.Combine(TestSetup.NewFolder("download"), "report.pdf");
            // Two progress reports arrive for the same path, 25 then 50, with a total of 2048
            // bytes.
            FileUpDownHelper.getInstance(null).AddDownLoad(path, 25, 2048);
            FileUpDownHelper.getInstance(null).AddDownLoad(path, 50, 2048);
            // Only one row may exist for the path; its 1024 received bytes are 50 percent of 2048,
            // the latest report.
            FilesInfo row = Assert.Single(FileUpDownHelper.GetShowFileList(2, 20), f => f.filePath == path);
            Assert.Equal(2048, row.fileSize);
            Assert.Equal(1024, row.exSize);
            Assert.Equal(FileStatus.Runing, row.fileStatus);
        }

        [Fact]
        public void A_template_document_gives_its_parameters_and_tells_its_signature_picture()
        {
            // A PNG from the client's source images is embedded as the signature picture.
            byte[] signature = File.ReadAllBytes(Path.Combine(TestSetup.OutputRoot, "..", "..", "002_BrariTia", "src", "images", "blank.png"));
            string path = Path.Combine(TestSetup.NewFolder("docx"), "template.docx");
            XWPFDocument doc = new XWPFDocument();
            // Parameters appear in the body, in the header and in a table cell, and one of them
            // appears twice.
            doc.CreateParagraph().CreateRun().SetText("客户：{客户-名称}  金额：{工单-金额-大写}  {服务内容}");
            doc.CreateHeaderFooterPolicy().CreateHeader(NPOI.XWPF.Model.XWPFHeaderFooterPolicy.DEFAULT).CreateParagraph().CreateRun().SetText("单号：{工单号}");
            var table = doc.CreateTable(1, 2);
            table.GetRow(0).GetCell(0).SetText("{产品-型号}");
            table.GetRow(0).GetCell(1).SetText("{客户-名称}");
            doc.CreateParagraph().CreateRun().AddPicture(new MemoryStream(signature), (int)NPOI.XWPF.UserModel.PictureType.PNG, "signature.png", 100000, 100000);
            using (FileStream fs = File.Create(path))
                doc.Write(fs);

            WordProcessHelper helper = new WordProcessHelper();
            // The header's parameter comes first, then the body's, then the table's, and the
            // repeated one is listed once.
            Assert.Equal(new[] { "{工单号}", "{客户-名称}", "{工单-金额-大写}", "{服务内容}", "{产品-型号}" }, helper.GetContentParamList(path, out string pageText));
            Assert.Contains("客户：", pageText);
            // The picture is recognised by its bytes; other bytes find no match.
            Assert.True(helper.IsExistsImage(path, signature));
            Assert.False(helper.IsExistsImage(path, new byte[] { 1, 2, 3 }));

            string text = Path.Combine(Path.GetDirectoryName(path), "template.txt");
            // A plain text file is read the same way, with duplicates removed.
            File.WriteAllText(text, "{a-b} {c} {a-b}");
            Assert.Equal(new[] { "{a-b}", "{c}" }, helper.GetContentParamList(text, out _));
            // The blank template that "add template" starts from.
            Assert.Empty(helper.GetContentParamList(Path.Combine(TestSetup.OutputRoot, "TemplateFile", "afterservicepaper.docx"), out _));
        }

        [Fact]
        public void The_bluetooth_daemon_settings_are_written_into_its_ini()
        {
            string path = Path.Combine(TestSetup.NewFolder("ini"), "BT", "renbetor_Daemon.ini");
            // The BT folder does not exist yet, so the writer must create the folder and the file.
            IniFileHelper ini = new IniFileHelper(path);
            ini.IniWriteValue("httpHost", "userid", "7");
            ini.IniWriteValue("other", "a", "1");
            ini.IniWriteValue("httpHost", "companyid", "3");
            // Rewriting a key changes its value in place, so userid stays first in its section.
            ini.IniWriteValue("httpHost", "userid", "8");
            // Sections follow the order of first write, with no blank lines between them.
            Assert.Equal(new[] { "[httpHost]", "userid=8", "companyid=3", "[other]", "a=1" }, File.ReadAllLines(path));
        }

        [Fact]
        public void A_message_for_the_phone_is_base64_json()
        {
            // The object is serialised to JSON and Base64-encoded from UTF-8; adbmsg stays an
            // escaped string, not nested JSON.
            string msg = adbHelper.ConvertMsg(new { userid = "7", adbmsg = "{\"Oid\":5,\"Type\":32}" });
            Assert.Equal("{\"userid\":\"7\",\"adbmsg\":\"{\\\"Oid\\\":5,\\\"Type\\\":32}\"}", Encoding.UTF8.GetString(Convert.FromBase64String(msg)));
        }

        [Fact]
        public void The_pages_compile_under_the_names_that_the_start_opens()
        {
            // The compiled WPF resources must hold the BAML of the windows that the start opens,
            // under lower-case names.
            using var reader = new System.Resources.ResourceReader(typeof(App).Assembly.GetManifestResourceStream("Renbetor_Main.g.resources"));
            var names = new List<string>();
            var entries = reader.GetEnumerator();
            while (entries.MoveNext())
                names.Add((string)entries.Key);
            Assert.Contains("checkwindow.baml", names);
            Assert.Contains("loadingwindow.baml", names);
        }

        [Fact]
        public void The_phone_link_ends_its_receive_loop_when_the_phone_closes_the_connection()
        {
            // The link is made without its constructor and gets a connected socket through its
            // private _client field.
            var link = (Kehu51Socket_USB)RuntimeHelpers.GetUninitializedObject(typeof(Kehu51Socket_USB));
            int messages = 0;
            link.OnReceive += msg => messages++;
            TcpListener phone = new TcpListener(IPAddress.Loopback, 0);
            phone.Start();
            Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            client.Connect((IPEndPoint)phone.LocalEndpoint);
            typeof(Kehu51Socket_USB).GetField("_client", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(link, client);
            // The accepted side closes at once, so the link's receive reaches the end of the
            // stream.
            phone.AcceptSocket().Close();
            Thread receive = new Thread(() => typeof(Kehu51Socket_USB).GetMethod("Receive", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(link, null));
            receive.Start();
            // Receive must return within five seconds, raise no message and leave the socket
            // disconnected.
            Assert.True(receive.Join(5000));
            Assert.Equal(0, messages);
            Assert.False(client.Connected);
        }

        [Fact]
        public void The_main_window_socket_hands_the_updater_end_notice_to_the_bluetooth_helper()
        {
            var window = (MainWindow)RuntimeHelpers.GetUninitializedObject(typeof(MainWindow));
            // Disposing the singleton first gives this fact a fresh helper.
            BTCallerHelper.DisposeInstance();
            // The handler is invoked directly with the notice as the socket would deliver it; the
            // flag is then read from the helper singleton it set.
            typeof(MainWindow).GetMethod("Kehu51Socket_OnReceiveMsg").Invoke(window, new object[] { new melmeRex.Kehu51SocketMsgInfo { fromdevice = 103, todevice = 20, msgtype = "13081", msg = "{\"status\":-1}" } });
            Assert.True(BTCallerHelper.getInstance(window).BTUpdateOver);
            BTCallerHelper.DisposeInstance();
        }

        [Fact]
        public void The_login_handed_over_by_the_launcher_sets_the_urls_loads_the_user_and_is_saved_for_auto_login()
        {
            // Token.dll holds the token and a number separated by '|'; ReadLogin builds both web
            // addresses from that number, 7 and 72.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Token.dll"), "tk9|7");
            var window = (MainWindow)RuntimeHelpers.GetUninitializedObject(typeof(MainWindow));
            // LoadUserInfo writes Admin into MainModel, so MainModel must exist first.
            window.MainModel = new BrariTia.Model.MainModel();
            Assert.True((bool)typeof(MainWindow).GetMethod("ReadLogin").Invoke(window, null));
            Assert.Equal("https://7.crm.example", Constant.WebUrl);
            Assert.Equal("https://72.crm.example", Constant.Web2Url);

            string query = null;
            // Web2Url is pointed at a local server to capture the user-info request.
            Constant.Web2Url = TestSetup.StartHttp((request, body) =>
            {
                query = request.Url.PathAndQuery;
                return Encoding.UTF8.GetBytes("{\"st\":true,\"data\":{\"userId\":12,\"userIdSec\":\"u12\",\"companyId\":3,\"isElectric\":1,\"teamCreateManID\":12}}");
            });
            Assert.True((bool)typeof(MainWindow).GetMethod("LoadUserInfo").Invoke(window, null));
            // The token from Token.dll goes into the query string.
            Assert.Equal("/Api/NewClient/GetUserInfo.aspx?token=tk9", query);
            Assert.Equal(12, window.userId);
            Assert.Equal("u12", window.userIdSec);
            Assert.Equal(3, window.companyId);
            Assert.True(window.MainModel.Admin);
            // The token is also saved where the launcher reads it, for auto login.
            Assert.Equal("tk9", TelroVel.Utils.GetLoginToken());
            // Both files are removed so that later facts start logged out.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Token.dll"));
            PubManage.DeleteCache();
        }

        [Fact]
        public void Printing_fetches_the_pages_style_sheets_and_script_files_only()
        {
            // The server answers each request with its own path, so a fetched file's content shows
            // which URL was fetched.
            string origin = TestSetup.StartHttp((request, body) => Encoding.UTF8.GetBytes(request.Url.AbsolutePath));
            var bridge = (ScriptCallbackManager)RuntimeHelpers.GetUninitializedObject(typeof(ScriptCallbackManager));
            string page = "<link rel=\"icon\" href=\"/i.ico\"><link rel=\"stylesheet\" href=\"/a.css\"><script>var x = 1;</script><script src=\"/b.js\"></script>";
            // Only the stylesheet and the external script are fetched, each tagged with its kind;
            // the icon link and the inline script are skipped.
            Assert.Equal(new[] { "style--/a.css", "script--/b.js" }, bridge.GetJsContent(page, origin));
        }

        [Fact]
        public void The_export_sizes_its_columns_by_content_and_keeps_only_multi_row_merges()
        {
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            XSSFWorkbook workbook = new XSSFWorkbook();
            var sheet = workbook.CreateSheet("导出");
            var row = sheet.CreateRow(0);
            row.CreateCell(0).SetCellValue("客户名称");
            row.CreateCell(1).SetCellValue(new string('x', 80));
            // Widths are in 1/256 of a character: the short header gets 13 characters, while the
            // 80-character cell is held to 50.
            typeof(ExportManage).GetMethod("SetExcelWidthAuto", flags).Invoke(null, new object[] { sheet, 1, true, 0 }); // the last column's index, as the export passes
            Assert.Equal(13 * 256, sheet.GetColumnWidth(0));
            Assert.Equal(50 * 256, sheet.GetColumnWidth(1));

            var merges = new List<BrariTia.Entity.Export.ExcelMerginInfo>();
            var pending = new List<BrariTia.Entity.Export.ExcelMerginInfo> { new() { RowBegin = 1, RowEnd = 3 }, new() { RowBegin = 4, RowEnd = 4 } };
            // Only the span from row 1 to row 3 moves into merges; the single-row span is dropped
            // and pending is emptied.
            typeof(ExportManage).GetMethod("HandleMerginInfo", flags).Invoke(null, new object[] { merges, pending });
            Assert.Single(merges);
            Assert.Equal(3, merges[0].RowEnd);
            Assert.Empty(pending);
        }
    }
}
