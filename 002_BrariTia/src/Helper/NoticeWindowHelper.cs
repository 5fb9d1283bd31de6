/*
 * Routes notices to the notice window and Bluetooth step codes to the page. ReceiveMsg first
 * diverts DriverStepInfo to setBTStep on the public window. For other types it sets an icon number
 * and call flag by message type, fills empty titles through GetDownLoadMsg, and hands the DTO as
 * JSON to the notice window's windowNoticeComp.SendData. One shared instance is reached through
 * getInstance and cleared by DisposeInstance; it keeps the window references taken when it was
 * built.
 */
using braritia_exe;
using BrariTia.ClientEnum;
using BrariTia.Entity;
using Newtonsoft.Json;
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;

namespace BrariTia.Helper
{
    public class NoticeWindowHelper
    {
        private MainWindow mainWindow;
        public NoticeWindowHelper(MainWindow mainWindowInput)
        {
            mainWindow = mainWindowInput;
            // The notice window is captured once; if mainWindow.noticeWindow is null here, notices
            // are skipped until DisposeInstance lets a new instance be built.
            noticeWindow = mainWindowInput.noticeWindow;
        }

        private static NoticeWindowHelper _instance;
        private NoticeWindow noticeWindow;

        /// <summary>
        /// GetDownLoadMsg recognises these ids; InstallBTDeviceHelper sends all its notices under
        /// BTMsgID.
        /// </summary>
        public const string BTMsgID = "33333333-3333-3333-3333-333333333333";
        public const string BTCallMsgID = "11111111-1111-1111-1111-111111111111";

        public static NoticeWindowHelper getInstance(MainWindow _windowObj)
        {
            if (_instance == null)
            {
                _instance = new NoticeWindowHelper(_windowObj);
            }
            return _instance;
        }

        public void LogonSucess()
        {
            Entity.NoticeDTO noticeDTO = new Entity.NoticeDTO();
            noticeDTO.title = "登录成功";
            // This exact title also makes ReceiveMsg call mainWindow.ShowNoticeWindow with 3000.
            ReceiveMsg(GateWayMsgTypeEnum.Notice_Info_Success, noticeDTO);
        }

        public void CallConnected()
        {
            
        }

        public void ReceiveMsg(GateWayMsgTypeEnum wayMsgTypeEnum, NoticeDTO noticeDTO)
        {
            if (wayMsgTypeEnum == GateWayMsgTypeEnum.DriverStepInfo)
            {
                // Step codes are dropped entirely while isShowBTStep is false.
                if (!mainWindow.isShowBTStep) { return; }

                if (mainWindow.isShowBTStep)
                {
                    // The title is passed as a quoted, escaped script string.
                    mainWindow.execJs(ClientEnum.ExecJsWindow.PubWindow, "top.window.topParentVue.setBTStep(" + JsonConvert.SerializeObject(noticeDTO.title) + ")", "CallingModes");
                }
                return;
            }

            // Types not listed leave messageico and calling as they were on the DTO. Error types
            // keep their title as given, even an empty one.
            switch (wayMsgTypeEnum)
            {
                case GateWayMsgTypeEnum.Notice_DownloadSucess:
                case GateWayMsgTypeEnum.Notice_Info_IKnow:
                case GateWayMsgTypeEnum.Notice_Info_ConfirmCancle:
                case GateWayMsgTypeEnum.Notice_Info_Confirm:
                case GateWayMsgTypeEnum.Notice_Info_Success:
                    noticeDTO.messageico = 2;
                    noticeDTO.title = GetDownLoadMsg(wayMsgTypeEnum, noticeDTO, noticeDTO.title);
                    break;

                case GateWayMsgTypeEnum.Notice_Downloading:
                case GateWayMsgTypeEnum.Notice_DownloadProcess:
                case GateWayMsgTypeEnum.Notice_Info_Blank:
                case GateWayMsgTypeEnum.Notice_Info_WithInfo:
                    noticeDTO.messageico = 1;
                    noticeDTO.title = GetDownLoadMsg(wayMsgTypeEnum, noticeDTO, noticeDTO.title);
                    break;
                case GateWayMsgTypeEnum.Notice_DownloadError:
                case GateWayMsgTypeEnum.Notice_Info_Error:
                    noticeDTO.messageico = 3;
                    break;
                case GateWayMsgTypeEnum.BTCallInNew:
                case GateWayMsgTypeEnum.Notice_NewCallIn:
                    noticeDTO.messageico = 4;
                    noticeDTO.calling = 0;
                    break;
                case GateWayMsgTypeEnum.Notice_CallOut:
                    noticeDTO.messageico = 5;
                    noticeDTO.calling = 0;
                    break;
                case GateWayMsgTypeEnum.Notice_Connect:
                    noticeDTO.messageico = 5;
                    noticeDTO.calling = 1;
                    break;
                case GateWayMsgTypeEnum.Notice_hangup:
                    noticeDTO.messageico = 5;
                    noticeDTO.calling = 0;
                    break;
            }

            // msgtype carries the enum's numeric value; only call notices (icons 4 and 5) check
            // the phone marker file.
            noticeDTO.msgtype = (int)wayMsgTypeEnum ;
            if (noticeDTO.messageico == 4 || noticeDTO.messageico == 5)
            {
                noticeDTO.alwaysOnPhone = GetCallSourceFromPhone();
            }

            if (noticeWindow!=null)
            {
                // The JSON text is passed as a quoted, escaped script string.
                // Notices also come from background tasks (the Bluetooth check), so the script runs
                // on the window's thread.
                string js = "window.windowNoticeComp.SendData(" + JsonConvert.SerializeObject(JsonConvert.SerializeObject(noticeDTO)) + ")";
                // BeginInvoke queues the call and returns at once, so the title test below runs
                // before the script does.
                noticeWindow.Dispatcher.BeginInvoke(new System.Action(() => noticeWindow.execJs(js)));
            }
               

            // The match is on the title text, so any notice titled 登录成功, not only LogonSucess,
            // opens the notice window.
            if (noticeDTO.title == "登录成功")
            {
                mainWindow.ShowNoticeWindow(3000, noticeDTO);
            }
        }

        public static bool GetCallSourceFromPhone()
        {
            // Only whether BTData/phonecall.always exists under the application base directory
            // matters, not what it contains.
            string PhoneCallAlwaysFilePath = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "BTData") + "/phonecall.always";
            if (File.Exists(PhoneCallAlwaysFilePath))
            {
                return true;
            }

            return false;
        }

        public string GetDownLoadMsg(GateWayMsgTypeEnum wayMsgTypeEnum, NoticeDTO noticeDTO, string title)
        {
            // A non-empty title is returned unchanged. Otherwise, Notice_Downloading with id
            // BTMsgID gives 蓝牙组件 followed by 下载中, any other id gives 下载中 alone, and types not
            // listed give only the prefix.
            if (!string.IsNullOrEmpty(title)) { return title; }

            if(noticeDTO.id == BTMsgID || noticeDTO.id == BTCallMsgID) { title = "蓝牙组件";  }else {title = ""; }

            switch (wayMsgTypeEnum)
            {
                case GateWayMsgTypeEnum.Notice_DownloadSucess:
                    title += "下载成功！";
                    break;
                case GateWayMsgTypeEnum.Notice_Info_IKnow:
                case GateWayMsgTypeEnum.Notice_Info_ConfirmCancle:
                case GateWayMsgTypeEnum.Notice_Info_Confirm:
                case GateWayMsgTypeEnum.Notice_Info_Blank:
                case GateWayMsgTypeEnum.Notice_Info_WithInfo:
                case GateWayMsgTypeEnum.Notice_Info_Success:
                    title += "成功！";
                    break;
                case GateWayMsgTypeEnum.Notice_Downloading:
                case GateWayMsgTypeEnum.Notice_DownloadProcess:
                    title += "下载中";
                    break;
            }

            return title;
        }

        public void SendMsg(GateWayMsgTypeEnum wayMsgTypeEnum,string msg)
        {
            
        }

        public static void DisposeInstance()
        {
            // The next getInstance builds a fresh instance and picks up the current noticeWindow.
            _instance = null;
        }
    }
}
