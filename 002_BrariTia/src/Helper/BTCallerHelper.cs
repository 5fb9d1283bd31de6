/*
 * Controls an external Bluetooth caller daemon and relays its messages into the desktop window.
 * Run, Exit and Restart start and kill the renbetor_CallerDaemon executable under the BT folder,
 * and SendMsg and the command methods write numbered commands to it through the window's
 * kehu51Socket. ReceiveMsg turns the daemon's numbered replies into page script calls, tray icon
 * and state changes, notice window updates and call events handled by CallData2WindowHelper. One
 * instance is created by getInstance and keeps the first MainWindow it gets until DisposeInstance
 * clears it. The pid field carries the current call id from the connecting and connect messages to
 * the voice-source switch, and BTUpdateOver gates the automatic restart after a socket drop.
 */
using BrariTia.ClientEnum;
using BrariTia.Entity;
using BrariTia.Entity.END;
using BrariTia.Services;
using melmeRex;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using ZXing.QrCode.Internal;

namespace BrariTia.Helper
{
    /// <summary>
    /// 蓝牙呼叫助理类
    /// </summary>
    public class BTCallerHelper
    {
        /// <summary>
        /// Every UI, socket and script call goes through this window, which is fixed when the
        /// instance is first built.
        /// </summary>
        private MainWindow windowObj;
        private static BTCallerHelper _instance = null;
        /// <summary>
        /// Static ini file shared by all instances; the constructor and resetIniData write userid
        /// and companyid into its httpHost section.
        /// </summary>
        public static IniFileHelper ini = new IniFileHelper(@"BT\renbetor_Daemon.ini");
        public static Timer timer = null;
        public DateTime? callStartTime;

        //蓝牙的进程ID
        public int pid;

        //是否已经成功的假恶化包
        public bool BTUpdateOver=false;

        /// <summary>
        /// Private so that instances come only from getInstance. Each id is written only when it is
        /// non-null, so a null id leaves the value already in the ini file unchanged.
        /// </summary>
        private BTCallerHelper(MainWindow _windowObj)
        {
            windowObj = _windowObj;

            if (windowObj.userId != null)
            {
                ini.IniWriteValue("httpHost", "userid", windowObj.userId.ToString());
            }

            if (windowObj.companyId != null)
            {
                ini.IniWriteValue("httpHost", "companyid", windowObj.companyId.ToString());
            }
        }

        /// <summary>
        /// Repeats the constructor's ini writes. ReceiveMsg calls it when the daemon first reports
        /// the ready state, so the file holds the window's current ids.
        /// </summary>
        public void resetIniData()
        {
            if (windowObj.userId != null)
            {
                ini.IniWriteValue("httpHost", "userid", windowObj.userId.ToString());
            }

            if (windowObj.companyId != null)
            {
                ini.IniWriteValue("httpHost", "companyid", windowObj.companyId.ToString());
            }
        }

        /// <summary>
        /// After the first call the argument is ignored and the stored instance is returned. After
        /// DisposeInstance the next call builds a new instance with the window it is given, which
        /// writes the ids to the ini file again.
        /// </summary>
        public static BTCallerHelper getInstance(MainWindow _windowObj)
        {
            if (_instance == null)
            {
                _instance = new BTCallerHelper(_windowObj);   
            }
            return _instance;
        }

        /// <summary>
        /// Matches by process name without the .exe extension; any number of matching processes
        /// counts as running.
        /// </summary>
        public bool CallerDaemonIsRun()
        {
            Process[] AdbIsRun = Process.GetProcessesByName("renbetor_CallerDaemon");
            if ((AdbIsRun != null) && (AdbIsRun.Length > 0))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Silent when needMsg is false, which is how the socket-drop and "nomsg" paths call it.
        /// With messages, the RestartBTProcess and RestartBTProcessOK step messages bracket the
        /// stop and start, and auto-running is reset before the final step message.
        /// </summary>
        public void Restart(bool needMsg=true)
        {
            if (needMsg)
            {
                InstallBTDeviceHelper.getInstance(windowObj).SendBtDoningMsg("蓝牙正在重启，请稍候");
                InstallBTDeviceHelper.getInstance(windowObj).SendStepMsg("RestartBTProcess");
            }

            //停止蓝牙
            Exit();

            // Kill does not wait for the process to end, so without this pause Run could still
            // find the old daemon through CallerDaemonIsRun and start nothing.
            Thread.Sleep(500);

            //重启蓝牙
            Run(true);

            if (needMsg)
            {
                InstallBTDeviceHelper.getInstance(windowObj).SendBtDoneMsg("蓝牙重启完成。");

                //reset AutoRunning
                InstallBTDeviceHelper.getInstance(windowObj).resetAutoRunning();

                //如果在线升级，返回结束指令
                InstallBTDeviceHelper.getInstance(windowObj).SendStepMsg("RestartBTProcessOK");
            }            
        }

        /// <summary>
        /// Fits the System.Timers.Timer Elapsed signature. It always shows the progress messages
        /// and calls Run with its default iniDown of true, but sends no step messages and does not
        /// reset auto-running.
        /// </summary>
        public void Restart(object sender, System.Timers.ElapsedEventArgs e)
        {
            InstallBTDeviceHelper.getInstance(windowObj).SendBtDoningMsg("蓝牙正在重启，请稍候");

            //停止蓝牙
            Exit();

            Thread.Sleep(500);

            //重启蓝牙
            Run();

            InstallBTDeviceHelper.getInstance(windowObj).SendBtDoneMsg("蓝牙重启完成。");
        }

        /// <summary>
        /// Does nothing while the daemon runs. Otherwise, if the executable exists and no driver
        /// install is underway, it queues the start on the window's dispatcher and returns before
        /// the process starts. The else branch is taken when the file is missing and also when a
        /// driver install is in progress; in both cases, with iniDown true, it asks
        /// InstallBTDeviceHelper to download the program.
        /// </summary>
        public void Run(bool iniDown=true)
        {
            if (!CallerDaemonIsRun())
            {
                FileInfo btCallerDaemonFile = new FileInfo(@"BT/renbetor_CallerDaemon.exe");
                if (btCallerDaemonFile.Exists && (!InstallBTDeviceHelper.getInstance(windowObj).IsIntallingDriver()))
                {

                    windowObj.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        try
                        {
                            ProcessStartInfo procStartInfoAdb = new ProcessStartInfo(btCallerDaemonFile.FullName);

                            bool hasRightUsbBT = false;
                            //检测蓝牙设备是否能顺到
                            if (InstallBTDeviceHelper.getInstance(windowObj).CheckHasRightUsbBtDev(ref hasRightUsbBT))
                            {
                                if (!hasRightUsbBT)
                                {
                                    //前两个条件怎么都不满足则以管理员
                                    procStartInfoAdb.Verb = "runas";
                                    //如果是更新，则等收到端口响应时启动管理员权限
                                    if (!iniDown)
                                    {
                                        return;
                                    }
                                }
                            }

                            // Verb such as runas only takes effect when the start goes through the
                            // shell, which needs UseShellExecute set to true.
                            procStartInfoAdb.UseShellExecute = true;
                            procStartInfoAdb.CreateNoWindow = true;
                            procStartInfoAdb.WindowStyle = ProcessWindowStyle.Hidden;
                            Process.Start(procStartInfoAdb);
                        }
                        catch (Exception ex)
                        {
                            // Start failures, such as a refused elevation prompt, are reported
                            // here. Because this runs inside the dispatched action, the caller of
                            // Run never sees them.
                            InstallBTDeviceHelper.getInstance(windowObj).SendErroInfo(ex.Message);
                        }
                    }));
                }
                else
                {
                    if (iniDown)
                    {
                        InstallBTDeviceHelper.getInstance(windowObj).DownLoadBtProgram();
                    }
                }
            }
        }

        /// <summary>
        /// Each of the two process names is killed only when exactly one process has that name;
        /// zero or several are left running. It does not wait for them to end.
        /// </summary>
        public static void Exit()
        {
            Process[] procArray = Process.GetProcessesByName("renbetor_CallerDaemon");
            if (procArray.Length == 1)
            {
                procArray[0].Kill();
            }

            procArray = Process.GetProcessesByName("Renbetor_HFP");
            if (procArray.Length == 1)
            {
                procArray[0].Kill();
            }
        }

        /// <summary>
        /// 判断是否存在更新文件
        /// </summary>
        /// <returns></returns>
        public bool existsDriverFiles()
        {
            // Resolved against the application base directory, so it does not depend on the
            // working directory. ReceiveMsg uses this to skip the automatic restart while this
            // installer file is present.
            string FilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"BT\Driver\Driver\renbetor_USBDriverInstaller.exe");
            return File.Exists(FilePath) ;

        }

        /// <summary>
        /// 蓝牙返回数据处理
        /// </summary>
        /// <param name="msgObj"></param>
        public void ReceiveMsg(Kehu51SocketMsgInfo msgObj)
        {
            // These defaults are replaced in the cases that use them. A msgtype that does not
            // parse becomes 0, and a value that matches no case does nothing.
            NoticeDTO noticeDTO = new NoticeDTO();
            BTMsgCallerDTO btMsgDTO = new BTMsgCallerDTO();

            AdbMsgEntity entity = new AdbMsgEntity();


            int msgtype = 0;
            int.TryParse(msgObj.msgtype,out msgtype);
            switch ((GateWayMsgTypeEnum)msgtype)
            {
                case GateWayMsgTypeEnum.BTCallSate:
                case GateWayMsgTypeEnum.BTHardDevPullOut:
                case GateWayMsgTypeEnum.BTCallerName:
                case GateWayMsgTypeEnum.ScanBTDevSucuess:
                case GateWayMsgTypeEnum.ScanBTDevOver:
                    // The raw message text is passed to the page unchanged.
                    BTCallerHelper.getInstance(windowObj).SendBTToWeb(msgObj.msg);
                    break;
                //蓝牙连接电话判断
                case GateWayMsgTypeEnum.AskConnectPhoneNumResponce:
                    // A non-empty reply is read as a connected phone, and an empty or null reply
                    // as disconnected.
                    if (!string.IsNullOrEmpty(msgObj.msg))
                    {
                        windowObj.execJs(ExecJsWindow.MainWindow, "top.window.topParentVue.blueToothConn()");
                    }
                    else
                    {
                        windowObj.execJs(ExecJsWindow.MainWindow, "top.window.topParentVue.blueToothDisConn()");
                    }
                    break;
                case GateWayMsgTypeEnum.BTCallSate_End:
                    // The outer message is an AdbMsgEntity whose Msg is itself JSON of a
                    // BTMsgCallerDTO, so the text is deserialized twice. The call is ended with
                    // the outer Oid first, and the hang-up notice is built afterwards from the
                    // inner object.
                    entity = JsonConvert.DeserializeObject<AdbMsgEntity>(msgObj.msg);

                    var showNotConnectionReuslt = entity.isShowNotConnectionReuslt;
                    CallData2WindowHelper.getInstance(windowObj).CallEnd(new SIP_CallHangUp_Info()
                    {
                        pid = entity.Oid,
                        IsShowNotConnectionReuslt = showNotConnectionReuslt
                    }, ClientEnum.CallOutMode.BluetoothCall);

                    btMsgDTO = JsonConvert.DeserializeObject<BTMsgCallerDTO>(entity.Msg);

                    noticeDTO = new NoticeDTO();
                    // An inner pid of 0 gives the untitled unknown-call notice with an empty
                    // subtitle; the Connect case below uses the same rule.
                    if (btMsgDTO.pid == 0)
                    {
                        noticeDTO.id = "11111111-1111-1111-1111-111111111111";
                        noticeDTO.title = "未知呼叫" ;
                        noticeDTO.subtitle = "";
                    }
                    else
                    {
                        noticeDTO.id = "11111111-1111-1111-1111-111111111111";
                        noticeDTO.title = btMsgDTO.linkmanname + "[" + btMsgDTO.cusname + "]";
                        noticeDTO.subtitle = btMsgDTO.telshow;
                    }



                    NoticeWindowHelper.getInstance(windowObj).ReceiveMsg(GateWayMsgTypeEnum.Notice_hangup, noticeDTO);
                    // Cleared so that a later voice-source switch reports no current call.
                    pid = 0;

                    break;
                case GateWayMsgTypeEnum.BTCallSate_Connecting:
                    entity = JsonConvert.DeserializeObject<AdbMsgEntity>(msgObj.msg);

                    // retObj is the same object as entity, so setting the dial mode here also
                    // changes entity.
                    AdbMsgEntity retObj = entity;
                    retObj.TelphoneDialingMode = ((int)CallOutMode.BluetoothCall).ToString();
                    var jsMsg = JsonConvert.SerializeObject(new PageResult<int, AdbMsgEntity, string>(1, retObj));

                    callStartTime = null;

                    btMsgDTO = JsonConvert.DeserializeObject<BTMsgCallerDTO>(entity.Msg);
                    noticeDTO = new NoticeDTO();
                    noticeDTO.id = "11111111-1111-1111-1111-111111111111";
                    noticeDTO.title = btMsgDTO.linkmanname + "[" + btMsgDTO.cusname + "]";
                    noticeDTO.subtitle = btMsgDTO.telshow;
                    NoticeWindowHelper.getInstance(windowObj).ReceiveMsg(GateWayMsgTypeEnum.Notice_CallOut, noticeDTO);
                    // Stored for SendMsg, which passes it to BTCallerService.SwitchCallMode when
                    // the voice source changes.
                    pid = btMsgDTO.pid;

                    //手机呼叫，语音线路从蓝牙设备切到手机
                    if (NoticeWindowHelper.GetCallSourceFromPhone())
                    {
                        SendMsg(GateWayMsgTypeEnum.BTCallSwitchVoiceSource, "SwitchToPhone");
                    }
                    break;
                case GateWayMsgTypeEnum.BTCallSate_Connect:
                    entity = JsonConvert.DeserializeObject<AdbMsgEntity>(msgObj.msg);

                    // CallConn receives the inner JSON text unchanged, and the notice is built
                    // from a separate deserialization of that text.
                    CallData2WindowHelper.getInstance(windowObj).CallConn(entity.Oid, entity.Msg, ClientEnum.CallOutMode.BluetoothCall);

                    btMsgDTO = JsonConvert.DeserializeObject<BTMsgCallerDTO>(entity.Msg);

                    noticeDTO = new NoticeDTO();
                    if (btMsgDTO.pid == 0)
                    {
                        noticeDTO.id = "11111111-1111-1111-1111-111111111111";
                        noticeDTO.title = "未知呼叫" ;
                        noticeDTO.subtitle = "";
                    }
                    else
                    {
                        noticeDTO.id = "11111111-1111-1111-1111-111111111111";
                        noticeDTO.title = btMsgDTO.linkmanname + "[" + btMsgDTO.cusname + "]";
                        noticeDTO.subtitle = btMsgDTO.telshow;
                    }

                    NoticeWindowHelper.getInstance(windowObj).ReceiveMsg(GateWayMsgTypeEnum.Notice_Connect, noticeDTO);

                    pid = btMsgDTO.pid;

                    break;
                //蓝牙绑定完成后返回数据
                case GateWayMsgTypeEnum.BindBTSucess:
                    // The message is serialized as a JSON string literal, so it reaches the script
                    // quoted and escaped, not as an object.
                    windowObj.execJs(ExecJsWindow.MainWindow, "top.window.topParentVue.handleBindBTDevSuccess(" + JsonConvert.SerializeObject(msgObj.msg) + ")");
                    break;
                //蓝牙初始化信息
                case GateWayMsgTypeEnum.BTConnectState0:
                    windowObj.notifyIcon.Icon = Properties.Resources.bt_uninit;
                    windowObj.BTnotifyIcon = Properties.Resources.bt_uninit;
                    windowObj.BTnotifyIconState = BTStateEnum.UnIniti;
                    break;
                //蓝牙初始化信息
                case GateWayMsgTypeEnum.BTConnectState1:
                    // The icon changes on every ready message. The notice, the page disconnect
                    // call and the ini rewrite happen only when the state moves into Initied, so
                    // repeated ready messages do not repeat them. Coming from Connecting, the
                    // notice says the device disconnected; from any other state it says the device
                    // is ready.
                    if (windowObj.notifyIcon != null)
                    {
                        windowObj.notifyIcon.Icon = Properties.Resources.bt_inited;
                        windowObj.BTnotifyIcon = Properties.Resources.bt_inited;

                        string disconnMsg = "蓝牙设备已就绪";
                        if (windowObj.BTnotifyIconState == BTStateEnum.Connecting)
                        {
                            disconnMsg = "蓝牙已断开";
                        }

                        if (windowObj.BTnotifyIconState != BTStateEnum.Initied)
                        {
                            windowObj.BTnotifyIconState = BTStateEnum.Initied;
                            InstallBTDeviceHelper.getInstance(windowObj).SendBtDoneMsg(disconnMsg);

                            windowObj.execJs(ExecJsWindow.MainWindow, "top.window.topParentVue.blueToothDisConn()");

                            resetIniData();
                        }
                    }
                    break;
                //蓝牙连接设备信息
                case GateWayMsgTypeEnum.BTConnectState2:
                    windowObj.notifyIcon.Icon = Properties.Resources.bt_conneted;
                    windowObj.BTnotifyIcon = Properties.Resources.bt_conneted;
                    windowObj.BTnotifyIconState = BTStateEnum.Connecting;

                    InstallBTDeviceHelper.getInstance(windowObj).SendBtDoneMsg("蓝牙已连接");

                    // Deserializing screens out a JSON null. The raw text is then parsed again and
                    // written without indentation, so an object such as { "a": 1 } with line
                    // breaks becomes {"a":1} and fits into the one-line script call as an object
                    // literal.
                    BTDevInfo btDevInfo = JsonConvert.DeserializeObject<BTDevInfo>(msgObj.msg);

                    if (btDevInfo != null)
                    {
                        windowObj.execJs(ExecJsWindow.MainWindow, "top.window.topParentVue.setBlueToothConnDevInfo(" + JToken.Parse(msgObj.msg).ToString(Formatting.None) + ")");
                    }

                    break;
                //蓝牙重启消息
                case GateWayMsgTypeEnum.BTRestart:
                    bool needShowMsgWindow = true;
                    // Only the exact text "nomsg" suppresses the restart messages.
                    if (msgObj.msg == "nomsg")
                    {
                        needShowMsgWindow = false;
                    }
                    Restart(needShowMsgWindow);
                    break;
                //蓝牙显示蓝牙配对窗口消息
                case GateWayMsgTypeEnum.BTShowConnectWin:
                    ShowBtConnectWindow();
                    break;
                case GateWayMsgTypeEnum.BTDevConnected:
                    windowObj.execJs(ExecJsWindow.MainWindow, "top.window.topParentVue.blueToothConn()");
                    break;
                case GateWayMsgTypeEnum.BTDevDisConnect:
                    windowObj.execJs(ExecJsWindow.MainWindow, "top.window.topParentVue.blueToothDisConn()");
                    break;
                case GateWayMsgTypeEnum.BTCallSate_AudioConnect:
                    // Both the notice window and the main page are told, so the two views stay in
                    // step.
                    windowObj.noticeWindow.execJs("window.windowNoticeComp.resetSwitchBt()");
                    windowObj.execJs(ExecJsWindow.MainWindow, "top.window.topParentVue.resetSwitchBt()");
                    break;
                case GateWayMsgTypeEnum.BTCallSate_AudioDisConnect:
                    windowObj.noticeWindow.execJs("window.windowNoticeComp.audioDisconnect()");
                    windowObj.execJs(ExecJsWindow.MainWindow, "top.window.topParentVue.audioDisconnect()");
                    break;
                case GateWayMsgTypeEnum.BTSocket_DisConn:
                    //手动升级时防止一下代码执行
                    if (existsDriverFiles() || (!BTUpdateOver))
                    {
                        return;
                    }
                    

                    //socket 发现连接 end，则进行重启
                    Restart(false);
                    break;
                case GateWayMsgTypeEnum.BTUpdateOver:
                    // This class only sets the flag to true and never clears it, so once received,
                    // every later socket drop restarts the daemon silently.
                    this.BTUpdateOver = true;
                    break;
            }
        }

        /// <summary>
        /// 給蓝牙设备发消息
        /// </summary>
        /// <param name="wayMsgTypeEnum"></param>
        /// <param name="msg"></param>
        public void SendMsg(GateWayMsgTypeEnum wayMsgTypeEnum, string msg)
        {
            // Only five message types are handled; any other type is ignored.
            if (wayMsgTypeEnum == GateWayMsgTypeEnum.BTCall)
            {
                handleBTDevCall(msg);
            }
            else if (wayMsgTypeEnum == GateWayMsgTypeEnum.BTEndCall)
            {
                handleBTDevEndCall();
            }
            //切换线路
            else if (wayMsgTypeEnum == GateWayMsgTypeEnum.BTCallSwitchVoiceSource)
            {
                // Unlike TryConnectBT and BTDevDisConnect, this send passes a trailing 0 to the
                // socket.
                windowObj.kehu51Socket.SendMsg(((int)GateWayMsgTypeEnum.BTCallSwitchVoiceSource).ToString(), msg, Kehu51SocketDevice.Bluetooth, 0);
                int viewIndex = 0;
                // Example: "SwitchToPhone" selects view 1; any other text, such as a switch back
                // to the device, selects view 0 for the current pid.
                if (msg == "SwitchToPhone")
                {
                    viewIndex = 1;
                }

                //对呼助理界面切换语音线路界面
                BTCallerService.SwitchCallMode(this.pid, viewIndex);
            }
            //连接蓝牙设备
            else if (wayMsgTypeEnum == GateWayMsgTypeEnum.TryConnectBT)
            {
                // The bind request is sent under the BindBTMsg code, not under TryConnectBT.
                windowObj.kehu51Socket.SendMsg(((int)GateWayMsgTypeEnum.BindBTMsg).ToString(), msg, Kehu51SocketDevice.Bluetooth);
            }
            else if (wayMsgTypeEnum== GateWayMsgTypeEnum.BTDevDisConnect) {
                // Only this branch checks the socket for null; when it is null, nothing is sent.
                if (windowObj.kehu51Socket != null)
                {
                    windowObj.kehu51Socket.SendMsg(((int)GateWayMsgTypeEnum.BTDevDisConnect).ToString(), msg, Kehu51SocketDevice.Bluetooth);
                }
            }
        }

        /// <summary>
        /// 构建录音存储路径
        /// </summary>
        /// <param name="bTMsgCallerDTO"></param>
        /// <returns></returns>
        public string GetCallRecordFilePath(BTMsgCallerDTO bTMsgCallerDTO)
        {
            // The date folder uses the invariant culture so that "/" stays a slash under any
            // locale, and the time part drops its space. Example: tel 100, cusid 7, userId 3 gives
            // year/month/day/dialout_100_7_3_ followed by 14 digits of date and time, then .mp3.
            // CallEnd builds the same pattern from the call end time.
            var _now = DateTime.Now;
            return String.Format("{0}/dialout_{1}_{2}_{3}_{4}.mp3",
                _now.ToString("yyyy/MM/dd", System.Globalization.CultureInfo.InvariantCulture),
                bTMsgCallerDTO.tel,
                bTMsgCallerDTO.cusid,
                windowObj.userId,
                 _now.ToString("yyyyMMdd HHmmss").Replace(" ", ""));
        }

        /// <summary>
        /// 计时器询问蓝牙状态
        /// </summary>
        /// <param name="obj"></param>
        public void askBTConnectState(Object obj) {

            if (windowObj.kehu51Socket!=null)
            {
                windowObj.kehu51Socket.SendMsg(((int)BTOperateEnum.AskConnectPhone).ToString(),
                    "askconnectphonenum", Kehu51SocketDevice.Bluetooth, 0);
            }
        }



        #region 蓝牙指令相关 -- 涉及蓝牙相关

        /// <summary>
        /// 蓝牙扫描设备
        /// </summary>
        public void ScanBtDev()
        {
            // Run is called first so that a stopped daemon is started. The start itself is queued
            // on the dispatcher, so the scan command is sent without waiting for it.
            Run();
            windowObj.kehu51Socket.SendMsg(((int)BTOperateEnum.ScanBT).ToString(),
                        "scanbt", Kehu51SocketDevice.Bluetooth);
        }

        /// <summary>
        /// 蓝牙绑定设备
        /// </summary>
        public void CallBindBtDev(BTDevInfo macInfo)
        {
            windowObj.kehu51Socket.SendMsg(((int)BTOperateEnum.BindBTDev).ToString(),
                        JsonConvert.SerializeObject(macInfo), Kehu51SocketDevice.Bluetooth);
        }

        /// <summary>
        /// 蓝牙取消绑定设备
        /// </summary>
        public void CallDisBindBtDev()
        {
            windowObj.kehu51Socket.SendMsg(((int)BTOperateEnum.DisBindBTDev).ToString(),
                        "disbindbt", Kehu51SocketDevice.Bluetooth);
        }

        /// <summary>
        /// 呼叫客户
        /// </summary>
        /// <param name="msg"></param>
        public void handleBTDevCall(string msg)
        {
            // Order matters: the call window and call record are set up first, the outgoing-call
            // notice is shown next, and the original JSON text is forwarded to the daemon
            // unchanged last.
            var obj = JsonConvert.DeserializeObject<BTMsgCallerDTO>(msg);
            CallData2WindowHelper.getInstance(windowObj).CallOutSuccess(obj, ClientEnum.CallOutMode.BluetoothCall);

            NoticeDTO noticeDTO = new NoticeDTO();
            noticeDTO.id = "11111111-1111-1111-1111-111111111111";
            noticeDTO.title = obj.linkmanname + "[" + obj.cusname + "]";
            noticeDTO.subtitle = obj.telshow;
            NoticeWindowHelper.getInstance(windowObj).ReceiveMsg(GateWayMsgTypeEnum.Notice_CallOut, noticeDTO);
            windowObj.kehu51Socket.SendMsg(((int)GateWayMsgTypeEnum.BTCallAndroidMsg).ToString(), msg, Kehu51SocketDevice.Bluetooth, 0);
        }

        /// <summary>
        /// 挂断
        /// </summary>
        public void handleBTDevEndCall()
        {
            // Takes no call id; the daemon receives only the hang-up code and text.
            windowObj.kehu51Socket.SendMsg(((int)BTCallMsgEnum.hangup).ToString(), "hangup", Kehu51SocketDevice.Bluetooth, 0);
        }

        #endregion

        public void SendBTToWeb(string  devlist)
        {
            // Passes the text unchanged to the window's script callback manager.
            windowObj.scriptCallbackManager.SendBTToWeb(devlist);
        }

        public void ShowBtConnectWindow()
        {
            windowObj.gotoBTScanConnectPage();
        }

        public static void DisposeInstance()
        {
            // The next getInstance call builds a new instance around the window it receives.
            _instance = null;
        }
    }
}
