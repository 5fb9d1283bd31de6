/*
 * Manages an external SIP client process and relays call messages between the main window's socket
 * and the call UI. SendMsg first checks the socket, then calls Init, which launches the client
 * when it is not running. If the client was just launched or its executable is missing, the
 * message is queued instead of sent. When the gateway later reports SIP_SocketConn, ReceiveMsg
 * replays the queue through SendMsg. Other incoming types are parsed from JSON and forwarded to
 * CallData2WindowHelper.
 */
using BrariTia.ClientEnum;
using BrariTia.Entity;
using melmeRex;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace BrariTia.Helper
{
    /// <summary>
    /// 座机通讯帮助类
    /// </summary>
    public class SipHelper
    {
        /// <summary>
        /// Supplies the socket used for sending and the script bridge for warnings, and is passed
        /// on to the other helpers.
        /// </summary>
        private MainWindow _windowObj;
        private static SipHelper _instance;
        //sip客户端路径
        private string sipPath = Application.StartupPath + @"\sip\renbetor_sip.exe";
        //sip配置信息
        private string sip_ip = string.Empty;
        private string sip_username = string.Empty;
        private string sip_pwd = string.Empty;
        private string telphoneDialingMode = string.Format("{0}", Convert.ToInt32(CallOutMode.SipCall_PC));
        /// <summary>
        /// 本次未发送的Socket包
        /// </summary>
        private List<SocketNoSendMsgInfo> noSendMsgList = new List<SocketNoSendMsgInfo>();
        /// <summary>
        /// 操作未发送的Socket包的线程锁
        /// </summary>
        private object noSendMsgLock = new object();
        public SipHelper(MainWindow windowObj)
        {
            _windowObj = windowObj;
        }

        /// <summary>
        /// Returns the first instance created; the window passed on any later call is ignored.
        /// </summary>
        public static SipHelper getInstance(MainWindow _windowObj)
        {
            if (_instance == null)
            {
                _instance = new SipHelper(_windowObj);
            }
            return _instance;
        }
        /// <summary>
        /// 判断sip网关是否运行 没运行则启动sip网关
        /// </summary>
        /// <returns>返回是否需要继续指令触发</returns>
        public bool Init()
        {
            // True means the client was just launched or is absent, and SendMsg then queues the
            // message until the gateway reports a connection.
            bool returnResult = false;
            if (File.Exists(sipPath))
            {
                // A client is launched only when no process named renbetor_sip exists; otherwise
                // the result stays false and SendMsg sends at once.
                if (!IsRun())
                {
                    Process cmd = new Process();
                    cmd.StartInfo.FileName = sipPath;
                    cmd.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    cmd.StartInfo.CreateNoWindow = true;
                    cmd.Start();

                    returnResult = true;
                }
                // The call recorder is started on every Init where the executable exists, whether
                // or not the client was just launched.
                CallRecordrHelper.getInstance(_windowObj).Run();
            }
            else
            {
                returnResult = true;
                // With the executable missing, the sip sub-program is handed to
                // UpdateHelper.InitiSubProgram, and returning true makes SendMsg queue the
                // message.
                UpdateHelper.InitiSubProgram(_windowObj, "sip", "renbetor_sip", 0, false);
            }
            return returnResult;
        }

        /// <summary>
        /// 注册 SIP 服务信息
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="username"></param>
        /// <param name="pwd"></param>
        public void InitRegisterInfo(string ip, string username, string pwd)
        {
            this.sip_ip = ip;
            this.sip_username = username;
            this.sip_pwd = pwd;
        }

        /// <summary>
        /// 网关是否在运行
        /// </summary>
        /// <returns></returns>
        private bool IsRun()
        {
            Process[] processList = Process.GetProcesses();
            foreach (Process process in processList)
            {
                // The comparison ignores case, and ProcessName has no .exe extension, so it
                // matches the bare name.
                if (process.ProcessName.ToLower() == "renbetor_sip".ToLower())
                {
                    return true;
                }
            }
            return false;
        }

        public static void Exit()
        {
            List<string> processNameArr = new List<string>();
            processNameArr.Add("renbetor_sip");
            processNameArr.Add("renbetor_gateway");
            processNameArr.Add("adb");
            foreach (string processName in processNameArr)
            {
                //通过进程名字获取进程；
                Process[] processArr = Process.GetProcessesByName(processName);
                //只有一个进程时才结束该进程
                if (processArr.Length == 1)
                {
                    processArr[0].Kill();
                }
            }
        }
        /// <summary>
        /// 网关发送指令
        /// </summary>
        /// <param name="gateWayMsgTypeEnum"></param>
        /// <param name="msg"></param>
        public void SendMsg(GateWayMsgTypeEnum gateWayMsgTypeEnum, string msg)
        {
            // Without a socket the call window shows a warning and the message is dropped rather
            // than queued.
            if (_windowObj.kehu51Socket == null)
            {
                _windowObj.execJs(ExecJsWindow.CallWindow, @"topParentVue.confirmTips('','客户无忧网关已断开，请重启程序再次尝试！','warning', '我知道了',topParentVue.$refs.callObj.closeCurCallDiv)", "");
                return;
            }
            else if (Init())
            {
                lock (noSendMsgLock)
                {
                    if (gateWayMsgTypeEnum == GateWayMsgTypeEnum.SIP_CallOut)
                    {
                        // A new call-out discards all queued messages first, so only the latest
                        // call request and anything added after it get replayed.
                        noSendMsgList.Clear();
                    }
                    noSendMsgList.Add(new SocketNoSendMsgInfo
                    {
                        gateWayMsgTypeEnum = gateWayMsgTypeEnum,
                        msg = msg
                    });
                }
            }
            else
            {
                switch (gateWayMsgTypeEnum)
                {
                    case GateWayMsgTypeEnum.SIP_CallOut:
                        CallOutMsgInfo callOutMsg = JsonConvert.DeserializeObject<CallOutMsgInfo>(msg);
                        // The gateway request combines the registration details from
                        // InitRegisterInfo with the call target, and also carries the original msg
                        // unchanged as calloutmsgjson.
                        var _msg = JsonConvert.SerializeObject(new
                        {
                            serverip = sip_ip,//sip配置信息
                            ext = sip_username,//sip配置信息
                            pwd = sip_pwd,//sip配置信息
                            pid = callOutMsg.pid,//管家pid
                            followid = callOutMsg.followid,
                            tel = callOutMsg.tel,
                            calloutmsgjson = msg
                        });
                        // The message type is the enum's numeric value as a string, sent to the
                        // Sip device.
                        _windowObj.kehu51Socket.SendMsg(string.Format("{0}", Convert.ToInt32(gateWayMsgTypeEnum)), _msg, Kehu51SocketDevice.Sip, 0);
                        break;
                    case GateWayMsgTypeEnum.SIP_CallHangup:
                        // Hangups are forwarded as received, without registration details; any
                        // other type is not sent at all.
                        _windowObj.kehu51Socket.SendMsg(string.Format("{0}", Convert.ToInt32(gateWayMsgTypeEnum)), msg, Kehu51SocketDevice.Sip, 0);
                        break;
                }
            }
        }

        /// <summary>
        /// 接收网关指令
        /// </summary>
        /// <param name="gateWayMsgTypeEnum">接收的操作类型</param>
        /// <param name="msg">接收的内容</param>
        public void ReceiveMsg(GateWayMsgTypeEnum gateWayMsgTypeEnum, string msg)
        {
            // Message types not listed below are ignored.
            switch (gateWayMsgTypeEnum)
            {
                case GateWayMsgTypeEnum.SIP_SocketConn:
                    Thread.Sleep(1000);
                    // Queued messages are replayed in order, and each is removed after SendMsg
                    // returns. The C# lock is reentrant for the same thread, so SendMsg can take
                    // noSendMsgLock again during the replay.
                    lock (noSendMsgLock)
                    {
                        for (var i = 0; i < noSendMsgList.Count; i--, i++)
                        {
                            SendMsg(noSendMsgList[i].gateWayMsgTypeEnum, noSendMsgList[i].msg);
                            noSendMsgList.Remove(noSendMsgList[i]);
                        }
                    }
                    break;
                case GateWayMsgTypeEnum.SIP_ErrorMsg:
                    // Gateway errors reach the call window with the fixed arguments 0 and -1 plus
                    // the raw message text.
                    CallData2WindowHelper.getInstance(_windowObj).WindowReceiveMsg(0, -1, msg, CallOutMode.SipCall_PC);
                    break;
                case GateWayMsgTypeEnum.SIP_CallOut:
                    SIP_CallOut_Info callOut_Info = JsonConvert.DeserializeObject<SIP_CallOut_Info>(msg);
                    // The calloutmsg field is itself a JSON string, so it is deserialized a second
                    // time to rebuild the caller object for the window.
                    CallData2WindowHelper.getInstance(_windowObj).CallOutSuccess(JsonConvert.DeserializeObject<BTMsgCallerDTO>(callOut_Info.calloutmsg), CallOutMode.SipCall_PC);
                    break;
                case GateWayMsgTypeEnum.SIP_CallConn:
                    SIP_CallConn_Info callConn_Info = JsonConvert.DeserializeObject<SIP_CallConn_Info>(msg);
                    // Only pid is read from the parsed message; the full raw JSON is also passed
                    // on to the window.
                    CallData2WindowHelper.getInstance(_windowObj).CallConn(callConn_Info.pid, msg, CallOutMode.SipCall_PC);
                    break;
                case GateWayMsgTypeEnum.SIP_CallHangup:
                    SIP_CallHangUp_Info callHangUp_Info = JsonConvert.DeserializeObject<SIP_CallHangUp_Info>(msg);
                    CallData2WindowHelper.getInstance(_windowObj).CallEnd(callHangUp_Info, CallOutMode.SipCall_PC);
                    break;
            }
        }
    }
}
