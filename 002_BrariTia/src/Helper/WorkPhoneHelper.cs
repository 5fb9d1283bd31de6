/*
 * Bridges call-control messages between the main window and an external work-phone gateway process
 * reached through the window's kehu51Socket. SendMsg first checks the socket, then calls Init,
 * which scans running processes and starts the gateway executable, or hands setup to UpdateHelper
 * when the file is absent. While Init reports that the gateway was not already running, outgoing
 * messages are queued in noSendMsgList under noSendMsgLock. When ReceiveMsg gets
 * WorkPhone_SocketConn it replays that queue through SendMsg, and the other incoming types are
 * parsed from JSON and passed to CallData2WindowHelper. Exit kills the gateway processes by name.
 */
using BrariTia.ClientEnum;
using BrariTia.Entity;
using melmeRex;
using Microsoft.Win32;
using NPOI.OpenXmlFormats.Dml;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BrariTia.Helper
{
    public class WorkPhoneHelper
    {
        /// <summary>
        /// Supplies both the socket used for sending and the execJs call used for the warning
        /// dialog.
        /// </summary>
        private MainWindow _windowObj = null;

        private static WorkPhoneHelper _instance = null;

        /// <summary>
        /// Built from the application's startup folder; Init checks for and starts this exact file.
        /// </summary>
        private string workPhonePath = System.Windows.Forms.Application.StartupPath + @"\workphone\renbetor_WorkPhone.exe";

        //工作手机外呼方式
        private string telphoneDialingMode = string.Format("{0}", Convert.ToInt32(ClientEnum.CallOutMode.WorkPhoneCall_PC));

        //缓存尚未发送的网关消息
        private List<SocketNoSendMsgInfo> noSendMsgList = new List<SocketNoSendMsgInfo>();

        //还有信息未发送锁
        private object noSendMsgLock = new object();
        /// <summary>
        /// The constructor is public, so an instance made here directly has its own queue, separate
        /// from the one getInstance returns.
        /// </summary>
        public WorkPhoneHelper(MainWindow windowObj)
        {
            this._windowObj = windowObj;
        }

        public static WorkPhoneHelper getInstance(MainWindow _windowObj)
        {
            // The first call fixes the window for the rest of the process; later calls return the
            // same instance and ignore their argument.
            if (_instance == null)
            {
                _instance = new WorkPhoneHelper(_windowObj);
            }
            return _instance;
        }

        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        public bool Init()
        {
            // Returns true when messages must be queued, that is when the gateway was just started
            // or its file is missing, and false only when the file exists and a process of that
            // name is already running. SendMsg calls this on every send, so each send rescans the
            // process list and may start the gateway.
            bool isNeedCache = false;
            //判断工作手机网关是否存在
            if (System.IO.File.Exists(workPhonePath))
            {
                //判断工作手机网关是否已启动
                if (!IsRun())
                {
                    //启动效果手机网关
                    using (System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                    {
                        FileName = workPhonePath,
                        WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden,
                        CreateNoWindow = true
                    }))
                    {
                    }
                    isNeedCache = true;
                }
            }
            else
            {
                isNeedCache = true;
                // With the executable absent, the work is handed to UpdateHelper.InitiSubProgram
                // with the folder and program name, and sends keep being queued until a later Init
                // returns false.
                UpdateHelper.InitiSubProgram(_windowObj, "workphone", "renbetor_WorkPhone", 0, false);
            }
            return isNeedCache;
        }

        /// <summary>
        /// 判断工作手机网关是否已经运行
        /// </summary>
        /// <returns></returns>
        private bool IsRun()
        {
            bool flag = false;
            System.Diagnostics.Process[] allProcesses = System.Diagnostics.Process.GetProcesses();
            foreach (System.Diagnostics.Process process in allProcesses)
            {
                // Both names are lowercased, so the match ignores case; ProcessName has no .exe
                // extension, so the bare name is compared.
                if (process.ProcessName.ToLower() == "renbetor_workPhone".ToLower())
                {
                    flag = true;
                    break;
                }
            }
            // Every Process object from GetProcesses is disposed, including those after the match
            // that the loop skipped.
            foreach (System.Diagnostics.Process process in allProcesses)
                process.Dispose();
            return flag;
        }

        /// <summary>
        /// 杀掉进程
        /// </summary>
        public static void Exit()
        {
            var names = new List<string>()
            {
                "renbetor_workPhone",
                "renbetor_gateway"
            };
            foreach (var item in names)
            {
                System.Diagnostics.Process[] allProcesses = System.Diagnostics.Process.GetProcessesByName(item);
                // A process is killed only when exactly one has that name; when there are none or
                // several, nothing is killed for that name.
                if (allProcesses.Length == 1)
                {
                    allProcesses[0].Kill();
                }
            }
        }

        /// <summary>
        /// 发送消息
        /// </summary>
        /// <param name="gateWayMsgTypeEnum"></param>
        /// <param name="msg"></param>
        public void SendMsg(GateWayMsgTypeEnum gateWayMsgTypeEnum, string msg)
        {
            // With no socket, a warning dialog is shown in the call window and the message is
            // dropped, not queued.
            if (_windowObj.kehu51Socket == null)
            {
                _windowObj.execJs(ExecJsWindow.CallWindow, "topParentVue.confirmTips('','客户无忧网关已断开，请重启程序再次尝试！','warning', '我知道了',topParentVue.$refs.callObj.closeCurCallDiv)", "");
                return;
            }

            //工作手机网关没有启动 -- 缓存消息
            if (Init())
            {
                lock (noSendMsgLock)
                {
                    //如果当前外呼 ——》清空消息缓存 避免出现其他问题
                    if (gateWayMsgTypeEnum == GateWayMsgTypeEnum.WorkPhone_CallOut)
                    {
                        // A new outgoing call empties the queue, so a replay never sends older
                        // queued messages ahead of it; messages queued after it remain.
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
                    case GateWayMsgTypeEnum.WorkPhone_CallOut:// --- 发起呼叫 --- 特殊处理
                        CallOutMsgInfo callOutMsg = Newtonsoft.Json.JsonConvert.DeserializeObject<CallOutMsgInfo>(msg);
                        // The type code is sent as the enum's integer value in decimal text. For a
                        // call-out, pid, followid and tel are lifted from the JSON and sent
                        // together with the original JSON string, so the gateway gets both.
                        _windowObj.kehu51Socket.SendMsg(string.Format("{0}", Convert.ToInt32(gateWayMsgTypeEnum)), Newtonsoft.Json.JsonConvert.SerializeObject(new
                        {
                            pid = callOutMsg.pid,
                            followid = callOutMsg.followid,
                            tel = callOutMsg.tel,
                            msg = msg
                        }), Kehu51SocketDevice.WorkPhone, 0);
                        break;
                    case GateWayMsgTypeEnum.WorkPhone_CallHangup:// --- 挂断通话 --- 通讯信息
                        _windowObj.kehu51Socket.SendMsg(string.Format("{0}", Convert.ToInt32(gateWayMsgTypeEnum)), msg, Kehu51SocketDevice.WorkPhone, 0);
                        break;
                    // Any other type is dropped once the gateway is running, and that includes
                    // queued messages of other types when they are replayed.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// 接收返回消息处理
        /// </summary>
        /// <param name="gateWayMsgTypeEnum"></param>
        /// <param name="msg"></param>
        public void ReceiveMsg(GateWayMsgTypeEnum gateWayMsgTypeEnum, string msg)
        {
            switch (gateWayMsgTypeEnum)
            {
                case GateWayMsgTypeEnum.WorkPhone_SocketConn://  --- 工作手机 socket 链接成功 --- 发送以往缓存的消息
                    {
                        // Blocks the receiving thread for one second before the queue is replayed.
                        System.Threading.Thread.Sleep(1000);
                        lock (noSendMsgLock)
                        {
                            // Each queued message is taken off the queue and sent again once; one
                            // that SendMsg queues anew waits for the next connect. The lock is
                            // reentrant, so the nested SendMsg can take it again on this thread.
                            foreach (SocketNoSendMsgInfo item in noSendMsgList.ToArray())
                            {
                                noSendMsgList.Remove(item);
                                SendMsg(item.gateWayMsgTypeEnum, item.msg);
                            }
                        }
                    }
                    break;
                case GateWayMsgTypeEnum.WorkPhone_ErrorMsg://  --- 错误消息返回
                    {
                        // The error text is passed to the window unchanged, with fixed numeric
                        // arguments and the work-phone call-out mode.
                        CallData2WindowHelper.getInstance(_windowObj).WindowReceiveMsg(0, -1, msg, ClientEnum.CallOutMode.WorkPhoneCall_PC);
                    }
                    break;
                case GateWayMsgTypeEnum.WorkPhone_CallOut://  --- 发起呼叫 --- 返回呼叫成功处理 
                    {
                        WorkPhone_CallOut_Info callOutMsg = Newtonsoft.Json.JsonConvert.DeserializeObject<WorkPhone_CallOut_Info>(msg);
                        // calloutmsg is itself a JSON string inside the message, so it is parsed a
                        // second time into BTMsgCallerDTO.
                        CallData2WindowHelper.getInstance(_windowObj).CallOutSuccess(Newtonsoft.Json.JsonConvert.DeserializeObject<BTMsgCallerDTO>(callOutMsg.calloutmsg), ClientEnum.CallOutMode.WorkPhoneCall_PC);
                    }
                    break;
                case GateWayMsgTypeEnum.WorkPhone_CallConn://  --- 客户接听 --- 返回客户接听成功处理
                    {
                        // Only pid is read from the parsed object; the raw JSON is passed along
                        // with it.
                        WorkPhone_CallConn_Info workPhone_CallConn_Info = Newtonsoft.Json.JsonConvert.DeserializeObject<WorkPhone_CallConn_Info>(msg);
                        //客户接听成功 --- 打开正在接听页面
                        CallData2WindowHelper.getInstance(_windowObj).CallConn(workPhone_CallConn_Info.pid, msg, ClientEnum.CallOutMode.WorkPhoneCall_PC);
                    }
                    break;
                case GateWayMsgTypeEnum.WorkPhone_CallHangup://  --- 挂断通话 --- 通讯信息
                    {
                        // The hang-up payload is parsed into SIP_CallHangUp_Info and reported with
                        // the work-phone call-out mode.
                        SIP_CallHangUp_Info SIP_CallHangUp_Info = Newtonsoft.Json.JsonConvert.DeserializeObject<SIP_CallHangUp_Info>(msg);
                        CallData2WindowHelper.getInstance(_windowObj).CallEnd(SIP_CallHangUp_Info, ClientEnum.CallOutMode.WorkPhoneCall_PC);
                    }
                    break;
                default:
                    break;
            }
        }
    }
}
