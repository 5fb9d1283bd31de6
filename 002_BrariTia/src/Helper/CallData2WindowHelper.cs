/*
 * Pushes call events into the call window's scripts and keeps the matching BTCallerService record
 * in step. CallOutSuccess inserts the record, CallConn marks it connected and starts recording,
 * and CallEnd computes timings and the recording path, saves the log through the page and stops
 * recording. Page messages for a call go through WindowReceiveMsg, which wraps a pid, a numeric
 * type and text in a PageResult with Status 1. getInstance keeps one shared instance, and CallEnd
 * runs under a static lock so end events are handled one at a time.
 */
using melmeRex;
using System;
using System.IO;
using Newtonsoft.Json;
using BrariTia.Entity;
using System.Windows;
using BrariTia.Entity.END;
using BrariTia.ClientEnum;
using BrariTia.Services;

namespace BrariTia.Helper
{
    /// <summary>
    /// 来电数据助理
    /// </summary>
    public class CallData2WindowHelper
    {
        private MainWindow _windowObj;
        public CallData2WindowHelper(MainWindow windowObj) {
            this._windowObj = windowObj;
        }


        private static CallData2WindowHelper _instance = null;
        /// <summary>
        /// The argument is ignored once an instance exists. The constructor is public, so separate
        /// instances can also be built directly.
        /// </summary>
        public static CallData2WindowHelper getInstance(MainWindow _windowObj)
        {
            if (_instance == null)
            {
                _instance = new CallData2WindowHelper(_windowObj);
            }
            return _instance;
        }


        /// <summary>
        /// Static, so CallEnd calls on every instance share the same lock.
        /// </summary>
        private static object endLock = new Object();


        /// <summary>
        /// 呼出成功
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="callOutMode"></param>
        public void CallOutSuccess(BTMsgCallerDTO obj, CallOutMode callOutMode)
        {
            try
            {
                // The mode is sent as its integer value inside quotes. The record's start time is
                // the local time when this runs, and any failure here is logged, not thrown.
                _windowObj.execJs(ExecJsWindow.CallWindow, string.Format("top.window.module.PhoneCallOut({0},'{1}')",
                    JsonConvert.SerializeObject(obj),
                    Convert.ToInt32(callOutMode)));

                BTCallerService.InsertRecord(new BlueToothCallRecord()
                {
                    pid = obj.pid,
                    followid = obj.followid,
                    tel = obj.tel,
                    callOutMode = callOutMode,
                    callStartTime = DateTime.Now,
                    callInfo = JsonConvert.SerializeObject(obj)
                });
            }
            catch (Exception ex) {
                AccessHelper.WriteLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ":" + ex.ToString() + "\r\n");
            }
        }

        /// <summary>
        /// 通话连接
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="msg"></param>
        /// <param name="callOutMode"></param>
        public void CallConn(int pid, string msg, CallOutMode callOutMode)
        {
            try
            {
                // Type 4 marks the connect event on the page.
                WindowReceiveMsg(pid, 4, msg, callOutMode);

                var model = BTCallerService.GetModel(pid);
                if (model != null)
                {
                    _windowObj.execJs(ExecJsWindow.CallWindow, string.Format("top.window.module.SetCallStatusTime({0},{1},'2')", model.pid, model.followid));
                }

                //修改对呼状态为CallConn
                BTCallerService.UpdateCallStatus(pid, CallStatus.CallConn, DateTime.Now, 0);
                //开始录音
                CallRecordrHelper.getInstance(this._windowObj).SendStartReordMsg(pid);
            }
            catch (Exception ex)
            {
                AccessHelper.WriteLog(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ":" + ex.ToString() + "\r\n");
            }
        }


        /// <summary>
        /// 通话结束
        /// </summary>
        /// <param name="callEndInfo"></param>
        /// <param name="callOutMode"></param>
        public void CallEnd(SIP_CallHangUp_Info callEndInfo, CallOutMode callOutMode)
        {
            lock (endLock)
            {
                //判断录音文件是否生成
                var callData = BTCallerService.GetModel(callEndInfo.pid);

                //通话建立后，才会生成录音文件，所以以前做的标记和判定
                if (callData != null && callData.status == CallStatus.CallConn)
                {
                    // Example: pid 42 checks Record/<today>/42/42-in.mp3 and 42-out.mp3. If either
                    // file is missing, the recorder is restarted.
                    string _in = String.Format("Record/{0}/{1}/{2}-in.mp3", DateTime.Now.ToString("yyyyMMdd"), callEndInfo.pid, callEndInfo.pid);
                    string _out = String.Format("Record/{0}/{1}/{2}-out.mp3", DateTime.Now.ToString("yyyyMMdd"), callEndInfo.pid, callEndInfo.pid);

                    if ((!File.Exists(_in)) || (!File.Exists(_out)))
                    {
                        CallRecordrHelper.JustRestart();
                    }
                }
                // Type 6 is sent to the page even when no record exists for the pid.
                WindowReceiveMsg(callEndInfo.pid, 6, JsonConvert.SerializeObject(callEndInfo), callOutMode);

                if (callData != null)
                {
                    // Only Waiting and CallConn records are finalized. Once a record has become
                    // CallEnd, a repeated end event only notifies the page and saves nothing
                    // again.
                    if (callData.status == CallStatus.Waiting || callData.status == CallStatus.CallConn)
                    {
                        callData.callEndTime = DateTime.Now;

                        var callinfo = JsonConvert.DeserializeObject<BTMsgCallerDTO>(callData.callInfo);
                        callinfo.callStart = callData.callConnTime.ToString("yyyy-MM-dd HH:mm:ss");
                        callinfo.callEnd = callData.callEndTime.ToString("yyyy-MM-dd HH:mm:ss");
                        // The duration is computed only when the connect time is on or after
                        // 2000-01-01, so a default DateTime gives no duration. Example: connected
                        // 10:00:00 and ended 10:01:05 gives 65. A duration of 0 moves callStart
                        // back to the record's creation time.
                        if (callData.callConnTime >= DateTime.Parse("2000-01-01")) { callinfo.callTime = (int)callData.callEndTime.Subtract(callData.callConnTime).TotalSeconds; }
                        if (callinfo.callTime == 0)// 未接通时，起始时间取开始呼叫的时间
                            callinfo.callStart = callData.createtime.ToString("yyyy-MM-dd HH:mm:ss");



                        callinfo.telphoneDialingMode = Convert.ToInt32(callOutMode);

                        // Mode 50 becomes 51 when the record is flagged isMobileCall 1.
                        if (callinfo.telphoneDialingMode == 50 && callData.isMobileCall == 1)
                        {
                            callinfo.telphoneDialingMode = 51;
                        }
                        callinfo.filepath = String.Format("{0}/{1}/{2}/dialout_{3}_{4}_{5}_{6}.mp3",
                            callData.callEndTime.ToString("yyyy"),
                            callData.callEndTime.ToString("MM"),
                            callData.callEndTime.ToString("dd"),
                            callData.tel,
                            callinfo.cusid,
                            _windowObj.userId,
                            callData.callEndTime.ToString("yyyyMMdd HHmmss").Replace(" ", ""));
                        BTCallerService.UpdateCallStatus(callEndInfo.pid, CallStatus.CallEnd, callData.callEndTime, callinfo.callTime);

                        _windowObj.execJs(ExecJsWindow.CallWindow, "top.window.module.PhoneLogSave(" + JsonConvert.SerializeObject(callinfo) + ")");
                        //保存录音数据
                        if (callinfo.callTime > 0)
                        {
                            // A recording file is stored only for calls with a positive duration,
                            // while the stop-recording message is sent in every finalized case.
                            BTCallerService.AddRecordFile(callEndInfo.pid, callinfo.filepath);
                        }
                        
                        CallRecordrHelper.getInstance(_windowObj).SendStopReordMsg(callEndInfo.pid);
                    }
                }
            }
        }

        public void CallRecordUploadSuccess(int pid)
        {
            // The call length passed here is 0.
            BTCallerService.UpdateCallStatus(pid, CallStatus.RecordUpload, DateTime.Now, 0);
        }

        /// <summary>
        /// 发送数据到窗口
        /// </summary>
        /// <param name="pid"></param>
        /// <param name="jsReceiveType"></param>
        /// <param name="msg"></param>
        public void WindowReceiveMsg(int pid, int jsReceiveType, string msg, CallOutMode callOutMode)
        {
            // The mode is sent as its decimal integer text.
            AdbMsgEntity entity = new AdbMsgEntity()
            {
                Oid = pid,
                Type = jsReceiveType,
                Msg = msg,
                TelphoneDialingMode = string.Format("{0}", Convert.ToInt32(callOutMode)),

            };

            var result = JsonConvert.SerializeObject(new PageResult<int, AdbMsgEntity, string>() {
                Status = 1,
                Data = entity
            });

            _windowObj.execJs(ExecJsWindow.CallWindow, "top.window.notification.receiveMsg(" + result + ")");
        }



        /// <summary>
        /// 发送数据到主界面
        /// </summary>
        /// <param name="msg"></param>
        public void WindowReceiveMsg_PushServer(string msg)
        {
            // The message is parsed into a PushserverInfo and sent to the main window instead of
            // the call window.
            var pushServerInfo = JsonConvert.DeserializeObject<PushserverInfo>(msg);
            var pushserverMsg = new PageResult<int, PushserverInfo, string>
            {
                Status = 1,
                Data = pushServerInfo
            };
            var result = JsonConvert.SerializeObject(pushserverMsg);
            _windowObj.execJs(ExecJsWindow.MainWindow, "top.window.notification.receiveMsg(" + result + ")");
        }
    }
}
