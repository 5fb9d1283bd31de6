/*
 * Drives an Android phone through the adb command line, running each command via cmd.exe and
 * optionally capturing its stdout. Messages for the phone are JSON that is Base64-encoded and
 * broadcast to the phone app after its main activity is brought up. A type-2 message also arms a
 * check five seconds later that warns in the main window if the phone is not in a call. A type-6
 * message goes through CallEnd, which ends a live call by key event or else tells the web UI to
 * hang up. The first window passed in is kept statically for that delayed check.
 */
using BrariTia.ClientEnum;
using BrariTia.Entity;
using Newtonsoft.Json;
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace BrariTia.Call
{
    public class adbHelper
    {
        private static MainWindow _windowObj;

        // 通话中的计时器
        public static Timer isCallingTimer;

        // 发送adb命令
        public static string RunAdbCommand(string command, bool outPutResult = false, bool shellAdb = true)
        {
            string result = string.Empty;
            // Redirecting stdout needs UseShellExecute false, so one flag toggles both; without
            // capture the result stays empty. shellAdb prefixes "adb shell" so the command runs on
            // the phone.
            using (Process pcc = Process.Start(new ProcessStartInfo()
            {
                FileName = "cmd.exe",
                Arguments = shellAdb ? ("/C adb shell " + command) : ("/C adb " + command),
                RedirectStandardOutput = outPutResult,
                WindowStyle = ProcessWindowStyle.Hidden,
                UseShellExecute = !outPutResult,
                CreateNoWindow = true
            }))
            {
                pcc.WaitForExit();
                if (outPutResult)
                {
                    using (StreamReader reader = pcc.StandardOutput)
                    {
                        result = reader.ReadToEnd();
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 手机是否已连接
        /// </summary>
        /// <returns></returns>
        public static bool IsMobileOnLine()
        {
            string str = RunAdbCommand("devices", true, false);
            str = str.Replace("List of devices attached", "");
            if (str.Contains("device") || str.Contains("devices"))
            {
                // Seeing a device stops the polling timer that USBDevice starts on device changes.
                if (USBDevice.timer != null)
                {
                    USBDevice.timer.Dispose();
                    USBDevice.timer = null;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 获取手机型号
        /// </summary>
        /// <returns></returns>
        public static string GetDeviceName()
        {
            return RunAdbCommand("getprop ro.product.model", true);
        }

        public static string ConvertMsg(object obj)
        {
            // Base64 leaves no spaces or quotes, so the JSON passes as a single --es extra; for
            // example {"a":1} becomes eyJhIjoxfQ==.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(obj)));
        }

        /// <summary>
        /// 挂断电话
        /// </summary>
        public static void CallEnd(MainWindow winObj, string userid, AdbMsgEntity obj)
        {
            // The phone app's main activity is brought up before either branch runs.
            RunAdbCommand("am start -n com.renbetor/com.renbetor.action.home.ParentFrame");
            // 判断是否在通话中
            if (IsCalling())
            {
                // 挂断电话
                RunAdbCommand("input keyevent KEYCODE_ENDCALL");
                // 通知挂断电话手机已经挂断电话
                RunAdbCommand("am broadcast -a com.renbetor.receiver.MyAdbReceiver  -n com.renbetor/.receiver.MyAdbReceiver --es kehu51UsbMsg " + ConvertMsg(new { userid = userid, adbmsg = JsonConvert.SerializeObject(new AdbMsgEntity { Oid = obj.Oid, Type = 32 }) }));
            }
            else
            {
                // 保证通知服务器挂断电话
                winObj?.execJs(ExecJsWindow.CallWindow, $"topParentVue.$refs.callObj.hangUp(true, false, false, {obj.Oid})", "");
            }
        }

        /// <summary>
        /// 判断客户端是否在通话中
        /// </summary>
        /// <returns></returns>
        public static bool IsCalling()
        {
            bool isCalling = false;
            // The quotes make cmd hand the whole pipeline to adb, so grep runs on the phone.
            string callInfo = RunAdbCommand("\"dumpsys telephony.registry | grep mCallState\"", true);
            // States 1, 2 and 3 all count as in a call; anything else, including empty output,
            // gives false.
            if (callInfo.Contains("mCallState=3"))
            {
                isCalling = true;
            }
            else if (callInfo.Contains("mCallState=2"))// 已经接通
            {
                isCalling = true;
            }
            else if(callInfo.Contains("mCallState=1"))// 客户铃声响起
            {
                isCalling = true;
            }
            else 
            {
                isCalling = false;
            }
            return isCalling;
        }

        public static void SendMessage(MainWindow windowObj, string userid, string msg)
        {
            if(_windowObj == null)
            {
                _windowObj = windowObj;
            }
            // Only types 2 and 6 get special handling; every other type is just forwarded.
            AdbMsgEntity amo = JsonConvert.DeserializeObject<AdbMsgEntity>(msg);
            switch (amo.Type)
            {
                case 2:
                    ClearCallingTimer();// 这步是为了保证以前的timer都必须清除，只允许有一个
                    RunAdbCommand("am start -n com.renbetor/com.renbetor.action.home.ParentFrame");
                    RunAdbCommand("am broadcast -a com.renbetor.receiver.MyAdbReceiver  -n com.renbetor/.receiver.MyAdbReceiver --es kehu51UsbMsg " + ConvertMsg(new { userid = userid, adbmsg = msg }));
                    if (isCallingTimer == null)
                    {
                        // The first tick comes after 5 s, and CheckIsCalling disposes the timer on
                        // entry, so the 3 s period never repeats.
                        isCallingTimer = new Timer(CheckIsCalling, null, 5000, 3000);
                    }
                    break;
                case 6:
                    ClearCallingTimer();
                    CallEnd(windowObj, userid, amo);
                    break;
                default:
                    RunAdbCommand("am start -n com.renbetor/com.renbetor.action.home.ParentFrame");
                    RunAdbCommand("am broadcast -a com.renbetor.receiver.MyAdbReceiver  -n com.renbetor/.receiver.MyAdbReceiver --es kehu51UsbMsg " + ConvertMsg(new { userid = userid, adbmsg = msg }));
                    break;
            }
        }

        private static void ClearCallingTimer()
        {
            if (isCallingTimer != null)
            {
                isCallingTimer.Dispose();
                isCallingTimer = null;
            }
        }

        public static void CheckIsCalling(object obj)
        {
            ClearCallingTimer();
            // This needs a window stored by an earlier SendMessage; without one, no warning is
            // shown.
            if(!IsCalling() && _windowObj != null)
            {
                // 提示手机已解锁，并有打开客户无忧
                _windowObj.execJs(ExecJsWindow.MainWindow, $"topParentVue.confirmTips('','请检查：1、手机是否已解锁！2、客户无忧APP是否已启动！','warning', '我知道了',topParentVue.$refs.callObj.closeCurCallDiv)", "");
            }
        }
    }
}
