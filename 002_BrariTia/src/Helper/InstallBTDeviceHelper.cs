/*
 * Sets up USB Bluetooth calling: AutoRun checks the power state, any running driver installer, the
 * USB device, the driver state and the Windows version. It then either starts the driver install
 * or makes sure the caller daemon is running. Each outcome is reported through NoticeWindowHelper
 * under BTMsgID: step codes such as USBNOOK or Installing go to the page, and plain texts go to
 * the notice window. The static autoRunning flag is set at the start of AutoRun and cleared on
 * early exits, by SendBtDoneMsg and by DownLoadBtProgram. TestDriverIsInstallOver is a timer
 * callback that polls until the installer process ends and then restarts the caller.
 */
using HandyControl.Controls;
using braritia_exe;
using System;
using System.Diagnostics;
using System.IO;
using System.Timers;

namespace BrariTia.Helper
{
    public class InstallBTDeviceHelper
    {
        /// <summary>
        /// One shared instance; the window passed to the first getInstance call is kept and later
        /// arguments are ignored.
        /// </summary>
        private static InstallBTDeviceHelper _instance;

        /// <summary>
        /// Static, so one flag is shared by the whole process; after a successful AutoRun it stays
        /// true until resetAutoRunning runs.
        /// </summary>
        private static bool autoRunning = false;

        private MainWindow windowObj;

        public DateTime? callStartTime;

        private InstallBTDeviceHelper(MainWindow _windowObj)
        {
            windowObj = _windowObj;
        }

        public static InstallBTDeviceHelper getInstance(MainWindow _windowObj)
        {
            if (_instance == null)
            {
                _instance = new InstallBTDeviceHelper(_windowObj);
            }
            return _instance;
        }

        public bool isAutoRunning()
        {
            return autoRunning;
        }

        public void resetAutoRunning()
        {
            autoRunning = false;
        }

        public void AutoRun(bool sendWinMsg=true)
        {
            // Nothing happens unless isElectric is exactly 1, and nothing happens while an
            // installer process is still running; autoRunning is left untouched in both cases.
            if (windowObj.isElectric != 1) { return; }
            if (IsIntallingDriver()) { return; }
            
            autoRunning = true;

            bool isInstall = false;
            // The device lookup fills in isInstall; a missing device ends the run with USBNOOK and
            // clears the flag.
            if (!CheckHasRightUsbBtDev(ref isInstall))
            {
                if (sendWinMsg) { SendStepMsg("USBNOOK"); }
                resetAutoRunning();
                return;
            }

            // The Windows notice on the next line is sent even when sendWinMsg is false; only the
            // step codes depend on that argument.
            if(!CheckSystemIsOverWin10())
            {
                SendTestMsg("需win10及以上系统才支持蓝牙拨打电话功能！");
                if (sendWinMsg) { SendStepMsg("SystemNOOK"); }
                resetAutoRunning();
                return;
            }

            if (!isInstall)
            {
                if (sendWinMsg) { SendStepMsg("DriverNOOK"); }
            }
            
            // With no driver, InstallBtDriver sends Installing and its notice whatever sendWinMsg
            // is. With a driver, a stopped daemon is started. A running daemon in Initied or
            // Connecting is only reported as running, and in any other state it gets a Restart.
            if (isInstall==false)
            {
                InstallBtDriver();
            }else
            {
                if (!BTCallerHelper.getInstance(windowObj).CallerDaemonIsRun())
                {
                    BTCallerHelper.getInstance(windowObj).Run(true);
                }
                else
                {
                    if (windowObj.BTnotifyIconState == ClientEnum.BTStateEnum.Initied || windowObj.BTnotifyIconState == ClientEnum.BTStateEnum.Connecting)
                    {
                        if (sendWinMsg) { SendStepMsg("running"); }
                    }
                    else
                    {
                        BTCallerHelper.getInstance(windowObj).Restart(false);
                    }
                }
            }
        }

        public bool CheckSystemIsOverWin10()
        {
            // Only the major version is compared, so 10.0 passes and 6.3 fails.
            var isoverwin10 = Environment.OSVersion.Version.Major >= 10;
            if(isoverwin10)
            {
                return true;
            }
            return false;
        }

        public bool CheckHasRightUsbBtDev(ref bool isInstall)
        {
            // A negative index from DriverHelper.getDeviceIndex means no matching device; the
            // result tests only the sign.
            var devId = DriverHelper.getDeviceIndex(ref isInstall);
            if (devId < 0)
            {
                return false;
            }
            return true;
        }

        

        /// <summary>
        /// 检查或下载蓝牙程序
        /// </summary>
        /// <returns></returns>
        public bool DownLoadBtProgram()
        {
            bool isInstall = false;
            var rightUsbBtDev = CheckHasRightUsbBtDev(ref isInstall);
            if (rightUsbBtDev)
            {
                // The caller is stopped before UpdateHelper.InitiSubProgram is given the BT folder
                // and the daemon name; the auto-run flag is then cleared.
                BTCallerHelper.Exit();

                UpdateHelper.InitiSubProgram(windowObj, "BT", "renbetor_CallerDaemon", 0, true);
                resetAutoRunning();
                return true;
            }

            return true;
        }

        public bool InstallBtDriver(bool onlyInstall=true)
        {
            // Both paths are relative, so they resolve against the process's current directory. If
            // the installer exe is absent, DownLoadBtProgram runs and false is returned; otherwise
            // the daemon starts with Run(true) and the install is reported.
            FileInfo btProgram = new FileInfo("BT\\renbetor_CallerDaemon.exe");
            FileInfo btDriverProgram = new FileInfo("BT\\Driver\\Driver\\renbetor_USBDriverInstaller.exe");
            if (!btDriverProgram.Exists)
            {
                DownLoadBtProgram();
                return false;
            }
            BTCallerHelper.getInstance(windowObj).Run(true);

            SendBtDoningMsg("蓝牙驱动安装中");
            SendStepMsg("Installing");
            return true;
        }

        /// <summary>
        /// 测试驱动是否安装完成
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void TestDriverIsInstallOver(object sender, ElapsedEventArgs e)
        {
            // Expects sender to be the System.Timers.Timer that raised it. Once no process with
            // this name remains, completion is reported (which also clears autoRunning), the timer
            // is stopped and the caller is restarted with Restart(true).
            System.Diagnostics.Process[] myprocess = System.Diagnostics.Process.GetProcessesByName("renbetor_USBDriverInstaller");
            if (myprocess == null || myprocess.Length == 0)
            {
                SendBtDoneMsg("驱动安装结束。");
                SendStepMsg("Installed");
                ((System.Timers.Timer)sender).Stop();
                BTCallerHelper.getInstance(windowObj).Restart(true);
            }
        }

        public void SendTestMsg(string msf)
        {
            Entity.NoticeDTO noticeDTO = new Entity.NoticeDTO();
            noticeDTO.id = NoticeWindowHelper.BTMsgID;
            noticeDTO.title = msf;
            NoticeWindowHelper.getInstance(windowObj).ReceiveMsg(ClientEnum.GateWayMsgTypeEnum.Notice_Info_Blank, noticeDTO);
        }

        public void SendBtDoningMsg(string titile)
        {
            Entity.NoticeDTO noticeDTO = new Entity.NoticeDTO();
            noticeDTO.id = NoticeWindowHelper.BTMsgID;
            noticeDTO.title = titile;
            NoticeWindowHelper.getInstance(windowObj).ReceiveMsg(ClientEnum.GateWayMsgTypeEnum.Notice_Downloading, noticeDTO);
        }

        public void SendBtDoneMsg(string titile)
        {
            Entity.NoticeDTO noticeDTO = new Entity.NoticeDTO();
            noticeDTO.id = NoticeWindowHelper.BTMsgID;
            noticeDTO.title = titile;
            NoticeWindowHelper.getInstance(windowObj).ReceiveMsg(ClientEnum.GateWayMsgTypeEnum.Notice_Info_Blank, noticeDTO);
            // Clearing the flag here ends an auto-run once the driver install is reported done.
            resetAutoRunning();
        }

        //通知web端
        public void SendStepMsg(string titile)
        {
            Entity.NoticeDTO noticeDTO = new Entity.NoticeDTO();
            noticeDTO.id = NoticeWindowHelper.BTMsgID;
            noticeDTO.title = titile;
            // ReceiveMsg drops this type unless mainWindow.isShowBTStep is true, so step codes
            // never reach the notice window.
            NoticeWindowHelper.getInstance(windowObj).ReceiveMsg(ClientEnum.GateWayMsgTypeEnum.DriverStepInfo, noticeDTO);
        }

        //发送错误信息到通知窗口
        public void SendErroInfo(string title)
        {
            Entity.NoticeDTO noticeDTO = new Entity.NoticeDTO();
            noticeDTO.id = NoticeWindowHelper.BTMsgID;
            noticeDTO.title = title;
            NoticeWindowHelper.getInstance(windowObj).ReceiveMsg(ClientEnum.GateWayMsgTypeEnum.Notice_Info_Error, noticeDTO);
        }

        public bool IsIntallingDriver()
        {
            // GetProcessesByName takes the name without .exe; any match counts as installing.
            System.Diagnostics.Process[] myprocess = Process.GetProcessesByName("renbetor_USBDriverInstaller");
            if (myprocess == null || myprocess.Length == 0)
            {
                return false;
            }
            return true;
        }
    }
}
