/*
 * Coordinates updates for other applications. The constructor wires the gateway socket through
 * SocketHelper and then starts an hourly background job. A CheckUpdate message records or
 * refreshes one UpdateInfo per AppName and asks the update server whether a newer version exists.
 * If so, the package is downloaded, verified and extracted into UpdateTemp\<app>\<version>\ex; if
 * not, that app's staging folder is cleared. Update then kills the listed processes, copies the
 * files into the app's MainPath, and either restarts the app or hands off to ZenreVik_Update.exe,
 * while progress goes to PcClient as socket messages.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace ZenreVik
{
    public class Manage
    {
        /// <summary>
        /// Assigned by SocketHelper.iniKehu51Socket during construction.
        /// </summary>
        public Kehu51Socket kehu51Socket = null;
        /// <summary>
        /// One entry per AppName; CheckUpdate and CheckUpdateJob run on different threads and lock
        /// this list when reading or changing it.
        /// </summary>
        public List<UpdateInfo> updateList = new List<UpdateInfo>();
        private MainWindow window;
        /// <summary>
        /// Socket setup runs first and can block until the gateway connects; the hourly job starts
        /// only after that returns.
        /// </summary>
        public Manage(MainWindow _window)
        {
            window = _window;
            SocketHelper.getInstance(this).iniKehu51Socket();
            Task.Factory.StartNew(CheckUpdateJob);
        }

        /// <summary>
        /// Runs on the socket receive thread. The HTTP query happens here and only starts the
        /// download; any exception propagates into the receive loop.
        /// </summary>
        public void CheckUpdate(string msg,bool client=false)
        {
           UpdateInfo info = JsonConvert.DeserializeObject<UpdateInfo>(msg);
            lock (updateList)
            {
                // Matching uses the exact AppName. A match keeps its existing object and has its
                // fields overwritten, so list copies taken by CheckUpdateJob see the new values.
                var existing = updateList.FirstOrDefault(x => x.AppName == info.AppName);
                if (existing == null)
                {
                    updateList.Add(info);
                }
                else
                {
                    existing.Version = info.Version;
                    existing.Test = info.Test;
                    existing.MainPath= info.MainPath;
                    existing.MessageID = info.MessageID;
                    existing.KillProcess = info.KillProcess;
                    existing.IsLocal = info.IsLocal;
                }
            }
            // IsLocal 1 picks the local server address; the query sends the app's current version
            // and test flag, for example appname=X&version=3&test=0.
            var resp = Utils.Get(string.Format("{0}/Api/Update/CheckUpdate.aspx?appname={1}&version={2}&test={3}", info.IsLocal==1? Constant.CenterApiLocal:Constant.CenterApi, info.AppName, info.Version, info.Test));
            CheckUpdateResponse obj = JsonConvert.DeserializeObject<CheckUpdateResponse>(resp);
            // Update 1 means a newer package exists. Any other value removes every staged version
            // of the app and sends BTUpdateOver with status -1.
            if(obj.Update==1)
            {
                DownLoad(obj, info);
            }
            else
            {
                Utils.DeleteFolder(Path.Combine(Constant.MainPath, "UpdateTemp", info.AppName));
                kehu51Socket.SendMsg(((int)Enum.UpdateMessageType.BTUpdateOver).ToString(), JsonConvert.SerializeObject(new
                {
                    status = -1
                }),Kehu51SocketDevice.PcClient, 0);
            }
        }

        /// <summary>
        /// async void: callers resume at the first await and never see its exceptions; the catch
        /// turns them into Notice_DownloadError. If this version's ex folder already exists,
        /// nothing is downloaded or installed and only BTUpdateOver is sent.
        /// </summary>
        private async void DownLoad(CheckUpdateResponse resp,UpdateInfo info)
        {
            string path = Path.Combine(Constant.MainPath, "UpdateTemp", resp.AppName, resp.Version.ToString());
            string expath = Path.Combine(path, "ex");
            // The zip is named after the expected MD5 and stored inside
            // UpdateTemp\<app>\<version>.
            string file = Path.Combine(path, resp.MD5 + ".zip");
            if (!Directory.Exists(expath))
            {
                var message = new
                {
                    uuid = info.MessageID
                };
                kehu51Socket.SendMsg(((int)Enum.UpdateMessageType.Notice_Downloading).ToString(), JsonConvert.SerializeObject(message) ,Kehu51SocketDevice.PcClient, 0);
                try
                {
                    using (WebClient web = new WebClient())
                    {
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }
                        await web.DownloadFileTaskAsync(resp.Url, file);
                        var md5 = Utils.GetMD5(file);
                        // A hash mismatch rejects only non-local packages; with IsLocal set, the
                        // package is extracted whatever its hash. GetMD5 returns lowercase hex, so
                        // resp.MD5 must be lowercase to match.
                        if (md5 != resp.MD5 && info.IsLocal==0)
                        {
                            Utils.DeleteFolder(path);
                            kehu51Socket.SendMsg(((int)Enum.UpdateMessageType.Notice_DownloadError).ToString(), JsonConvert.SerializeObject(message), Kehu51SocketDevice.PcClient, 0);
                        }
                        else
                        {
                            // Extraction creates ex, which makes later DownLoad calls for this
                            // version skip the download. If Update throws, the catch deletes the
                            // whole version folder and reports an error.
                            ZipFile.ExtractToDirectory(file, Path.Combine(path, "ex"));
                            Update(resp, info);
                            kehu51Socket.SendMsg(((int)Enum.UpdateMessageType.Notice_DownloadSucess).ToString(), JsonConvert.SerializeObject(message), Kehu51SocketDevice.PcClient, 0);
                        }
                    }
                }
                catch (Exception)
                {
                    Utils.DeleteFolder(path);
                    kehu51Socket.SendMsg(((int)Enum.UpdateMessageType.Notice_DownloadError).ToString(), JsonConvert.SerializeObject(message), Kehu51SocketDevice.PcClient, 0);
                }
            }
            // Sent on every path: after success, after failure, and when the version was already
            // extracted.
            kehu51Socket.SendMsg(((int)Enum.UpdateMessageType.BTUpdateOver).ToString(), JsonConvert.SerializeObject(new 
            {
                status=-1
            }), Kehu51SocketDevice.PcClient, 0);
        }

        /// <summary>
        /// Does nothing unless the ex folder exists. Listed processes are closed and killed, and
        /// after a one-second pause the files are copied into MainPath, or into an empty path when
        /// MainPath is null.
        /// </summary>
        public void Update(CheckUpdateResponse resp,UpdateInfo info)
        {
            var expath = Path.Combine(Constant.MainPath, "UpdateTemp", resp.AppName, resp.Version.ToString(), "ex");
            if (Directory.Exists(expath))
            {
                foreach (string processName in info.KillProcess)
                {
                    Process[] processes = Process.GetProcessesByName(processName);
                    foreach (Process running in processes)
                    {
                        // CloseMainWindow only asks the process to close; Kill follows at once in
                        // either case.
                        running.CloseMainWindow();
                        running.Kill();
                    }
                }
                Thread.Sleep(1000);
                int count = 0;
                bool hasupdate = false;
                Exception copyError = null;
                try
                {
                    // hasupdate turns true when the package holds a ZenreVik folder; the copy
                    // skips that folder and leaves it to ZenreVik_Update.exe.
                    Utils.CopyDirectory(expath, info.MainPath??"", ref count, ref hasupdate);
                }
                catch(Exception ex)
                {
                    File.AppendAllText("log.txt",ex.ToString());
                    copyError = ex;
                }
                // Without a ZenreVik folder, the app is restarted directly, shown for BrariTia and
                // Renbetor_Server and hidden for the rest, and its staged version folder is
                // removed.
                if (!hasupdate)
                {
                    if (resp.AppName == "BrariTia" || resp.AppName== "Renbetor_Server")
                    {
                        Process.Start(info.MainPath + "\\" + resp.AppName + ".exe");
                    }
                    else
                    {
                        ProcessStartInfo startInfo = new ProcessStartInfo
                        {
                            FileName = info.MainPath + "\\" + resp.AppName + ".exe",
                            WindowStyle = ProcessWindowStyle.Hidden,
                            CreateNoWindow = true
                        };
                        Process.Start(startInfo);
                    }
                    Utils.DeleteFolder(Path.Combine(Constant.MainPath, "UpdateTemp", resp.AppName, resp.Version.ToString()));
                }
                else
                {
                    // update.ini gets four lines: the staged ZenreVik folder, its target under
                    // MainPath, the app executable to start, and show or hidden.
                    // ZenreVik_Update.exe is then started and this window is closed on the UI
                    // thread.
                    File.WriteAllLines(Path.Combine(Constant.MainPath, "update.ini"), new string[] {Path.Combine(expath,"ZenreVik"), Path.Combine(info.MainPath, "ZenreVik"), info.MainPath + "\\" + resp.AppName + ".exe", resp.AppName == "BrariTia"|| resp.AppName == "Renbetor_Server" ?"show":"hidden" });
                    Process.Start(Path.Combine(Constant.MainPath, "ZenreVik_Update.exe"));
                    window.Dispatcher.Invoke(() => {
                        window.Close();
                    });
                }
                // 复制失败：程序照样重新启动，DownLoad 报下载失败，版本不变，下次检查重新下载
                if (copyError != null)
                    throw copyError;
                // Reached only after a copy without errors; raising the stored version makes later
                // checks ask from the new version.
                if(info!=null)
                {
                    info.Version = resp.Version;
                }
                else
                    updateList.Add(new UpdateInfo { AppName = resp.AppName, Version = resp.Version, Test=info.Test });
            }
        }

        /// <summary>
        /// Wakes once an hour, and only when woken during hour 1 of the local clock does it recheck
        /// Renbetor_Server entries already registered by a CheckUpdate message. An error in one
        /// check is logged and the loop goes on.
        /// </summary>
        private void CheckUpdateJob()
        {
            while (true)
            {
                if (DateTime.Now.Hour == 1)
                {
                    List<UpdateInfo> list;
                    // The list is copied under the lock, so the network calls below run without
                    // holding it.
                    lock (updateList)
                        list = updateList.Where(x => x.AppName == "Renbetor_Server").ToList();
                    foreach (var info in list)
                    {
                        //一次检查出错不结束任务，下个小时再查
                        try
                        {
                            var resp = Utils.Get(string.Format("{0}/Api/Update/CheckUpdate.aspx?appname={1}&version={2}&test={3}", info.IsLocal == 1 ? Constant.CenterApiLocal : Constant.CenterApi, info.AppName, info.Version, info.Test));
                            CheckUpdateResponse obj = JsonConvert.DeserializeObject<CheckUpdateResponse>(resp);
                            if (obj.Update == 1)
                            {
                                // DownLoad is not awaited; the loop moves on while the download
                                // continues.
                                DownLoad(obj, info);
                            }
                            else
                            {
                                Utils.DeleteFolder(Path.Combine(Constant.MainPath, "UpdateTemp", info.AppName));
                            }
                        }
                        catch (Exception ex)
                        {
                            File.AppendAllText("log.txt", ex.ToString());
                        }
                    }
                }
                Thread.Sleep(1000*60*60);
            }
        }
    }
}
