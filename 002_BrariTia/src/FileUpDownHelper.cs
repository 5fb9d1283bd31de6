/*
 * Sends queued files to the net disk and records page downloads, with progress kept in FileService
 * rows and mirrored into the list window when it is open. AddUpload stores a row with status None
 * and calls Start, which lets only one background loop run; the loop keeps taking the first queued
 * row and passing it to Upload. Upload marks the row running and calls Send. Send's progress
 * callback re-reads the row every half second, writes progress, and aborts when the row is paused
 * or deleted. Shared state: the running flag, openOnPhone and downloads, each behind a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BrariTia.Base;
using BrariTia.ClientEnum;
using BrariTia.Entity;
using BrariTia.Helper;
using BrariTia.Services;
using Newtonsoft.Json;

namespace BrariTia
{
    /// <summary>
    /// 上传到网盘：排队的上传逐个发送（上传目标取自上传设置），进度显示在上传下载列表中
    /// </summary>
    public class FileUpDownHelper
    {
        private static FileUpDownHelper _instance;
        private MainWindow mainWindow;
        private readonly object runLock = new object();
        /// <summary>
        /// True while a queue loop runs; it is read and set only under runLock.
        /// </summary>
        private bool running;
        /// <summary>
        /// 上传完成后告知手机打开的文件
        /// </summary>
        private readonly HashSet<int> openOnPhone = new HashSet<int>();
        /// <summary>
        /// 页面下载：文件路径 → 行 id 与最后记录的进度
        /// </summary>
        private readonly Dictionary<string, (int id, long percent)> downloads = new Dictionary<string, (int id, long percent)>();

        private FileUpDownHelper(MainWindow _mainWindow)
        {
            mainWindow = _mainWindow;
        }

        /// <summary>
        /// Keeps the window from the first call; later arguments are ignored once the instance
        /// exists.
        /// </summary>
        public static FileUpDownHelper getInstance(MainWindow _mainWindow)
        {
            if (_instance == null)
            {
                _instance = new FileUpDownHelper(_mainWindow);
            }
            return _instance;
        }

        public static List<FilesInfo> GetShowFileList(int upOrDown, int count)
        {
            return FileService.GetFileList(upOrDown, count);
        }

        /// <summary>
        /// 加入上传队列（状态 None），toPhone 时上传后告知手机打开
        /// </summary>
        public int AddUpload(string filePath, bool toPhone)
        {
            if (!File.Exists(filePath))
            {
                // 0 signals that the file doesn't exist and nothing was queued.
                return 0;
            }
            int id = FileService.AddFile(new FilesInfo
            {
                upOrDown = 1,
                fileStatus = FileStatus.None,
                fileName = Path.GetFileName(filePath),
                filePath = filePath,
                fileSize = new FileInfo(filePath).Length,
                uploadTarget = UploadTargetEnum.Cloud,
                createtime = DateTime.Now
            });
            // Added before Start so a fast upload can't finish before its id is in the set.
            if (toPhone)
            {
                lock (openOnPhone)
                    openOnPhone.Add(id);
            }
            RefreshList();
            Start();
            return id;
        }

        /// <summary>
        /// 页面下载的进度：按文件路径记录为一行下载（大小 totalBytes，已收字节按百分比记下）；进度没变时不写
        /// </summary>
        public void AddDownLoad(string filePath, long percent, long totalBytes)
        {
            lock (downloads)
            {
                // A report with the same percent as the last one for this path returns without
                // touching the store.
                if (downloads.TryGetValue(filePath, out var last) && last.percent == percent)
                    return;
                // For a path not seen before, last is the default (0, 0), so id 0 creates a new
                // row marked running.
                int id = last.id > 0 ? last.id : FileService.AddFile(new FilesInfo
                {
                    upOrDown = 2,
                    fileStatus = FileStatus.Runing,
                    fileName = Path.GetFileName(filePath),
                    filePath = filePath,
                    fileSize = totalBytes,
                    createtime = DateTime.Now
                });
                downloads[filePath] = (id, percent);
                // Received bytes are worked out from the percent with integer maths: 1,000,000
                // bytes at 37 gives 370,000.
                long received = totalBytes * percent / 100;
                FileService.UpdateProgress(id, received);
                FileService.UpdateFileStatus(id, percent >= 100 ? FileStatus.Down : FileStatus.Runing, "");
                SetRow(id, row =>
                {
                    row.Percent = percent;
                    row.ExSize = Utils.FormatBytesStr(received);
                    row.ExSizeLong = received;
                });
                // The whole list reloads only for a new row or a finished one; other steps just
                // change the visible row.
                if (last.id == 0 || percent >= 100)
                {
                    RefreshList();
                }
            }
        }

        /// <summary>
        /// 依次上传排队的文件，直到没有
        /// </summary>
        public void Start()
        {
            lock (runLock)
            {
                // The check and the set share the lock, so concurrent calls start at most one
                // loop; later calls return at once.
                if (running)
                    return;
                running = true;
            }
            Task.Run(() =>
            {
                try
                {
                    FilesInfo next;
                    // The queue is queried again after each upload, so rows added during the run
                    // are seen; the loop ends when the query finds nothing.
                    while ((next = FileService.GetQueuedUploads().FirstOrDefault()) != null)
                    {
                        Upload(next);
                    }
                }
                finally
                {
                    // Cleared in finally so an exception in the loop doesn't leave Start blocked
                    // for good.
                    lock (runLock)
                        running = false;
                }
            });
        }

        /// <summary>
        /// 上传一个文件；暂停或取消时中止，错误记在该行
        /// </summary>
        private void Upload(FilesInfo info)
        {
            FileService.UpdateFileStatus(info.id, FileStatus.Runing, "");
            SetRow(info.id, row => row.FileStatus = FileStatus.Runing);
            DateTime start = DateTime.Now;
            try
            {
                // MinValue makes the first callback do the check.
                DateTime lastCheck = DateTime.MinValue;
                string fids = Send(info.filePath, info.fileName, 0, 0, false, "", 0, 0, (sent, total) =>
                {
                    // 每半秒（及最后一块）读一次状态、记一次进度，不是每块都读写数据库
                    if (sent < total && (DateTime.Now - lastCheck).TotalMilliseconds < 500)
                        return true;
                    // With 64 KB chunks written every few milliseconds, most callbacks return
                    // early; the final one (sent == total) always gets here.
                    lastCheck = DateTime.Now;
                    FilesInfo now = FileService.GetFile(info.id);
                    // Returning false makes ProgressContent throw, which ends the upload in the
                    // catch below and leaves the pause or delete status as is; a missing row also
                    // stops the upload.
                    if (now == null || now.fileStatus == FileStatus.Pause || now.fileStatus == FileStatus.Delete)
                        return false;
                    FileService.UpdateProgress(info.id, sent);
                    // The 1 ms floor keeps the speed division finite right after the start.
                    double seconds = Math.Max((DateTime.Now - start).TotalSeconds, 0.001);
                    SetRow(info.id, row =>
                    {
                        row.ExSize = Utils.FormatBytesStr(sent);
                        row.ExSizeLong = sent;
                        // Rounded up: 1 byte of 1000 shows 1%, and an empty file shows 100.
                        row.Percent = total > 0 ? Math.Ceiling((decimal)sent * 100 / total) : 100;
                        row.Speed = Utils.FormatBytesStr((long)(sent / seconds)) + "/S";
                    });
                    return true;
                });
                FileService.UpdateResult(info.id, fids);
                FileService.UpdateFileStatus(info.id, FileStatus.Down, "");
                bool toPhone;
                lock (openOnPhone)
                    toPhone = openOnPhone.Remove(info.id);
                if (toPhone)
                {
                    mainWindow?.execJs(ExecJsWindow.MainWindow, "top.window.topParentVue.openFileOnPhone(" + JsonConvert.SerializeObject(fids) + ")");
                }
            }
            catch (Exception ex)
            {
                // 暂停或取消时状态已由列表设置，保持不变
                FilesInfo now = FileService.GetFile(info.id);
                // Only a row that is still running gets the error; the inner exception's message
                // is used when there is one.
                if (now != null && now.fileStatus == FileStatus.Runing)
                {
                    FileService.UpdateFileStatus(info.id, FileStatus.Error, ex.InnerException?.Message ?? ex.Message);
                }
            }
            // Runs after success and failure alike, so the list shows the final state.
            RefreshList();
        }

        /// <summary>
        /// 上传到网盘（文件夹 folderID，视图 viewType），返回文件 ID；失败时 message 为原因
        /// </summary>
        public string UploadCloudFilePub(string filePath, string fileName, int folderID, int viewType, bool isTemp, out string message, string password, int tableID, int indexID)
        {
            message = string.Empty;
            try
            {
                // There is no progress callback here, so this upload can't be paused; any
                // exception becomes message and the result is empty.
                return Send(filePath, fileName, folderID, viewType, isTemp, password, tableID, indexID, null);
            }
            catch (Exception ex)
            {
                message = ex.Message;
                return string.Empty;
            }
        }

        /// <summary>
        /// multipart 上传；progress 返回 false 时中止
        /// </summary>
        private string Send(string filePath, string fileName, int folderID, int viewType, bool isTemp, string password, int tableID, int indexID, Func<long, long, bool> progress)
        {
            // Read on every send; with no selected target, targetid is sent as 0 and targetkey as
            // empty.
            ClientInfo target = ConfigHelper.GetConfig().UpLoadConfig.SelectUploadTargetInfo;
            using (FileStream stream = File.OpenRead(filePath))
            using (HttpClient client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan })
            {
                MultipartFormDataContent content = new MultipartFormDataContent();
                content.Add(new ProgressContent(stream, progress), "file", fileName);
                content.Add(new StringContent(mainWindow?.userIdSec ?? string.Empty), "uids");
                content.Add(new StringContent(folderID.ToString()), "folderid");
                content.Add(new StringContent(viewType.ToString()), "viewtype");
                content.Add(new StringContent(isTemp ? "1" : "0"), "istemp");
                content.Add(new StringContent(password ?? string.Empty), "password");
                content.Add(new StringContent(tableID.ToString()), "tableid");
                content.Add(new StringContent(indexID.ToString()), "indexid");
                content.Add(new StringContent(target == null ? "0" : target.id.ToString()), "targetid");
                content.Add(new StringContent(target == null ? string.Empty : target.key), "targetkey");
                // Blocks the calling thread; GetAwaiter().GetResult() rethrows the original
                // exception rather than an AggregateException.
                string html = client.PostAsync(Constant.NetDiskApi + "/FileUpload2/UploadFile", content).GetAwaiter().GetResult().Content.ReadAsStringAsync().GetAwaiter().GetResult();
                ResponseUrlInfo response = JsonConvert.DeserializeObject<ResponseUrlInfo>(html);
                // A false st becomes an exception, which Upload records as the row's error.
                if (!response.st)
                {
                    throw new Exception(response.errormsg);
                }
                return ConType.ToStr(response.data);
            }
        }

        /// <summary>
        /// 更新打开着的列表窗口中的行
        /// </summary>
        private void SetRow(int id, Action<UpLoadFileInfo> change)
        {
            // The window is read once; if no list window is open the row update is skipped, though
            // the store still holds the progress.
            var window = ShowWindow.UpDownListWindow;
            window?.Dispatcher.BeginInvoke(new Action(() =>
            {
                // Looked up by id on the UI thread; a row that isn't in the list is ignored.
                var row = window.UpLoadFileInfoList.FirstOrDefault(x => x.ID == id);
                if (row != null)
                    change(row);
            }));
        }

        private void RefreshList()
        {
            var window = ShowWindow.UpDownListWindow;
            // BeginInvoke queues the reload without making the upload thread wait.
            window?.Dispatcher.BeginInvoke(new Action(window.GetFileList));
        }

        /// <summary>
        /// 分块发送文件并报告进度
        /// </summary>
        private class ProgressContent : HttpContent
        {
            private readonly Stream stream;
            private readonly Func<long, long, bool> progress;

            public ProgressContent(Stream _stream, Func<long, long, bool> _progress)
            {
                stream = _stream;
                progress = _progress;
                Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/octet-stream");
            }

            protected override async Task SerializeToStreamAsync(Stream target, System.Net.TransportContext context)
            {
                // Sends 64 KB per chunk: a 204,800-byte file goes out as 65,536 bytes three times
                // and then 8,192, with progress called after each chunk.
                byte[] buffer = new byte[64 * 1024];
                long sent = 0;
                int read;
                while ((read = await stream.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                {
                    await target.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                    sent += read;
                    // The file length is the total; throwing OperationCanceledException stops
                    // writing the request body.
                    if (progress != null && !progress(sent, stream.Length))
                    {
                        throw new OperationCanceledException();
                    }
                }
            }

            protected override bool TryComputeLength(out long length)
            {
                // Reporting the length lets the multipart body carry a fixed size instead of an
                // unknown one.
                length = stream.Length;
                return true;
            }
        }
    }
}
