/*
 * Exposed to web pages as "winformBrower" and lets them drive the desktop client: messages,
 * dialogs, extra windows, file upload windows and calls. Each instance remembers the name of the
 * window that hosts its page. Dialog methods look that name up in ShowWindow.PubWindows, so one
 * class serves both the main page and dialog pages. Anything that touches windows is wrapped in
 * the main window's Dispatcher.Invoke, so it runs on that window's thread. Single windows kept in
 * ShowWindow are created on first use and then reused. Call methods pass the main window to the
 * Bluetooth, SIP, work phone and ADB helper singletons.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using BrariTia.Base;
using BrariTia.Call;
using BrariTia.ClientEnum;
using BrariTia.Dialog;
using BrariTia.Entity;
using BrariTia.Helper;
using BrariTia.Services;
using BrariTia.SubWin.Upload;
using IWshRuntimeLibrary;
using Newtonsoft.Json;

namespace BrariTia
{
    /// <summary>
    /// 网页（winformBrower）调用客户端：窗口、对话框、消息、通话
    /// </summary>
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public partial class ScriptCallbackManager
    {
        /// <summary>
        /// Always the main window, whatever window hosts the page.
        /// </summary>
        public MainWindow windowObj;
        /// <summary>
        /// 页面所在窗口的名称（PubWindow 按此查找）
        /// </summary>
        public string windowName;

        public ScriptCallbackManager(string _windowName, string _webViewName)
        {
            windowName = _windowName;
            windowObj = ShowWindow.MainWindow;
        }

        #region 消息
        public void ShowErrorInfo(string msg, int ms)
        {
            MessageHelper.ShowErrorInfo(msg, ms);
        }

        public void ShowSuccessInfo(string msg, int ms)
        {
            MessageHelper.ShowSuccessInfo(msg, ms);
        }

        /// <summary>
        /// 通知页面显示通知窗口 ms 毫秒
        /// </summary>
        public void ShowNoticeWindow(int ms)
        {
            windowObj.ShowNoticeWindow(ms, null);
        }

        public void HideNoticeWindow()
        {
            // The notice window is hidden on the main window's thread.
            windowObj.Dispatcher.Invoke(windowObj.noticeWindow.Hide);
        }
        #endregion

        #region 对话框
        /// <summary>
        /// The dialog is always owned by the main window. windowName becomes its parent name so
        /// range-selection results go back to the calling window. Show is modeless, so this returns
        /// before the user answers; the result arrives later through DialogCallBack.
        /// </summary>
        public void OpenDialog(DialogParaInfo para, CallBack callBack)
        {
            ShowWindow.MainWindow.Dispatcher.Invoke(() =>
            {
                PubWindow pubWindow = new PubWindow(para, callBack, windowName) { Owner = ShowWindow.MainWindow };
                pubWindow.Show();
            });
        }

        /// <summary>
        /// 页面打开对话框：para 为 DialogParaInfo 的 json
        /// </summary>
        public void OpenPubDialog(string paraJson, int callBack)
        {
            // The integer is cast without a check; a value that CallBack does not define lands in
            // the default branch of CallBackResult.
            OpenDialog(JsonConvert.DeserializeObject<DialogParaInfo>(paraJson), (CallBack)callBack);
        }

        /// <summary>
        /// 对话框页面取打开时的参数
        /// </summary>
        public string GetDialogParameter()
        {
            // Returns an empty string when this page is not hosted in a PubWindow or Parameter is
            // null.
            return ShowWindow.PubWindows.FirstOrDefault(x => x.Name == windowName)?.para.Parameter ?? string.Empty;
        }

        /// <summary>
        /// 对话框页面返回结果并关闭
        /// </summary>
        public void DialogCallBack(string data)
        {
            // Called from a page outside a dialog, the lookup finds nothing and nothing happens.
            PubWindow pubWindow = ShowWindow.PubWindows.FirstOrDefault(x => x.Name == windowName);
            pubWindow?.Dispatcher.Invoke(() =>
            {
                // The result is handled before Close, so returned is already true when
                // Window_Closed runs and the cancel script is skipped.
                pubWindow.CallBackResult(data);
                pubWindow.Close();
            });
        }

        public void CloseDialog()
        {
            PubWindow pubWindow = ShowWindow.PubWindows.FirstOrDefault(x => x.Name == windowName);
            // Closing without a result lets Window_Closed run para.cancelFunc if one was set.
            pubWindow?.Dispatcher.Invoke(pubWindow.Close);
        }
        #endregion

        #region 窗口
        public void OpenImWindow()
        {
            ShowWindow.MainWindow.Dispatcher.Invoke(() =>
            {
                // Created once and then reused; Show followed by Activate also brings an existing
                // window to the front.
                if (ShowWindow.ImWindow == null)
                {
                    ShowWindow.ImWindow = new ImWindow(ShowWindow.MainWindow);
                }
                ShowWindow.ImWindow.Show();
                ShowWindow.ImWindow.Activate();
            });
        }

        public void OpenGifWindow(string type)
        {
            // Each call opens a new, modeless GifWindow.
            ShowWindow.MainWindow.Dispatcher.Invoke(() => new GifWindow(type) { Owner = ShowWindow.MainWindow }.Show());
        }

        /// <summary>
        /// 确认框，返回是否确认
        /// </summary>
        public bool OpenConfirmWindow(string msg)
        {
            // ShowDialog blocks until the window closes. Only DialogResult true counts as
            // confirmed; false or null give false, and Invoke passes the bool back to the page.
            return ShowWindow.MainWindow.Dispatcher.Invoke(() => new ConfirmWindow(msg) { Owner = ShowWindow.MainWindow }.ShowDialog() == true);
        }

        public void OpenSaleNoticeWindow(string msgContent, int delaySeconds)
        {
            ShowWindow.MainWindow.Dispatcher.Invoke(() => new SaleNoticeWindow(msgContent, delaySeconds).Show());
        }

        public void OpenCallWindow()
        {
            ShowWindow.MainWindow.Dispatcher.Invoke(() =>
            {
                if (ShowWindow.CallWindow == null)
                {
                    ShowWindow.CallWindow = new CallWindow(ShowWindow.MainWindow);
                }
                ShowWindow.CallWindow.Show();
                ShowWindow.CallWindow.Activate();
            });
        }

        public void ExpandCallWindow()
        {
            // Does nothing while no call window has been created.
            ShowWindow.MainWindow.Dispatcher.Invoke(() => ShowWindow.CallWindow?.ExpandCallWindow());
        }

        public void CollapseCallWindow()
        {
            ShowWindow.MainWindow.Dispatcher.Invoke(() => ShowWindow.CallWindow?.CollapseCallWindow());
        }

        /// <summary>
        /// 通话最小化条：通话窗口隐藏，由条上的还原再显示
        /// </summary>
        public void OpenMinCall(string callCardJson)
        {
            ShowWindow.MainWindow.Dispatcher.Invoke(() =>
            {
                // Hides the call window. The first call creates MinCall from the card; later calls
                // give the existing MinCall the new card and call SetShow, and then it is shown
                // again.
                ShowWindow.CallWindow?.Hide();
                CallCardInfo callCardInfo = JsonConvert.DeserializeObject<CallCardInfo>(callCardJson);
                if (ShowWindow.MinCall == null)
                {
                    ShowWindow.MinCall = new MinCall(callCardInfo);
                }
                else
                {
                    ShowWindow.MinCall.callCardInfo = callCardInfo;
                    ShowWindow.MinCall.SetShow();
                }
                HandyControl.Controls.Notification.Show(ShowWindow.MinCall, HandyControl.Data.ShowAnimation.Fade, true);
            });
        }

        public void SetMinCallType(int pid, int callType)
        {
            // Does nothing until OpenMinCall has created MinCall.
            ShowWindow.MainWindow.Dispatcher.Invoke(() => ShowWindow.MinCall?.SetCallType(pid, callType));
        }

        public void SetMinCallTimeText(int pid, string callTimeText)
        {
            ShowWindow.MainWindow.Dispatcher.Invoke(() => ShowWindow.MinCall?.SetCallTimeText(pid, callTimeText));
        }

        /// <summary>
        /// 粘贴：剪贴板中的图片、文件或路径交给页面的上传
        /// </summary>
        public void PasteFile()
        {
            // Each paste builds a new MainWindowHelper around the main window.
            ShowWindow.MainWindow.Dispatcher.Invoke(new MainWindowHelper(windowObj).PasteFile);
        }

        /// <summary>
        /// Static, so all ScriptCallbackManager instances share the same two menus.
        /// </summary>
        private static ClipboardMenu clipboardMenu;
        private static ClipboardMenuForFastInput clipboardMenuForFastInput;
        /// <summary>
        /// 保持鼠标钩子可达：钩子设着时其回调不可被回收
        /// </summary>
        private static MouseHelper mouseHelper;

        /// <summary>
        /// 复制号码后的菜单（在鼠标处显示）
        /// </summary>
        public void OpenClipboardMenu(bool fastInput, string phone)
        {
            ShowWindow.MainWindow.Dispatcher.Invoke(() =>
            {
                // All three objects are created together, so checking clipboardMenu covers all of
                // them.
                if (clipboardMenu == null)
                {
                    clipboardMenu = new ClipboardMenu(ShowWindow.MainWindow);
                    clipboardMenuForFastInput = new ClipboardMenuForFastInput(ShowWindow.MainWindow);
                    mouseHelper = new MouseHelper(clipboardMenu, clipboardMenuForFastInput);
                }
                // The phone number is written only into the menu that will be shown.
                System.Windows.Window menu = fastInput ? clipboardMenuForFastInput : clipboardMenu;
                if (fastInput)
                    clipboardMenuForFastInput.phoneNumber.Content = phone;
                else
                    clipboardMenu.phoneNumber.Content = phone;
                // MousePosition is in physical screen pixels, and dividing by the main window's
                // ratios turns it into WPF units. For example, with RatioX 1.5, a cursor at X 300
                // puts the menu's Left at 200.
                var point = System.Windows.Forms.Control.MousePosition;
                menu.Left = point.X / ShowWindow.MainWindow.RatioX;
                menu.Top = point.Y / ShowWindow.MainWindow.RatioY;
                menu.Show();
            });
        }

        /// <summary>
        /// 退出登录：回到登录程序
        /// </summary>
        public void Logout()
        {
            ShowWindow.MainWindow.Dispatcher.Invoke(ShowWindow.MainWindow.BackToLogin);
        }

        /// <summary>
        /// 桌面快捷方式：启动登录程序，参数交给主程序
        /// </summary>
        public static void CreateLink(LinkParaInfo info)
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // WScript.Shell is created late-bound from its ProgID; the shortcut it returns is then
            // used through the typed IWshShortcut interface.
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(System.IO.Path.Combine(desktop, info.LinkName + ".lnk"));
            shortcut.TargetPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TelroVel.exe");
            shortcut.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            shortcut.Arguments = info.LinkArguments;
            shortcut.IconLocation = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "images", info.LinkIcon);
            shortcut.Save();
        }
        #endregion

        #region 上传下载
        public void OpenUpDownListWindow()
        {
            ShowWindow.MainWindow.Dispatcher.Invoke(() =>
            {
                if (ShowWindow.UpDownListWindow == null)
                {
                    ShowWindow.UpDownListWindow = new UpDownListWindow();
                }
                // The window is repositioned on every call, even when it already exists.
                ShowWindow.UpDownListWindow.SetPosition();
                ShowWindow.UpDownListWindow.Show();
                ShowWindow.UpDownListWindow.Activate();
            });
        }

        public void OpenAddFolderWindow(int parentFolderID, int viewType, string path)
        {
            // Opens modally; the folder context is passed through the initializer.
            ShowWindow.MainWindow.Dispatcher.Invoke(() => new AddFolderWindow { ParentFolderID = parentFolderID, viewType = viewType, Path = path, Owner = ShowWindow.MainWindow }.ShowDialog());
        }

        /// <summary>
        /// 售后工单模板编辑：param 为 OpenParam 的 json
        /// </summary>
        public void OpenAfterServicePaperTemplateEditWindow(string paramJson)
        {
            ShowWindow.MainWindow.Dispatcher.Invoke(() =>
            {
                var window = new AfterServicePaperTemplateEditWindow(JsonConvert.DeserializeObject<AfterServicePaperTemplateEditWindow.OpenParam>(paramJson));
                // Every call opens a new window. Registering it lets PubWindow.CallBackResult find
                // it by Name for range-selection results.
                ShowWindow.AfterServicePaperTemplateEditWindows.Add(window);
                window.Show();
            });
        }
        #endregion

        #region 通话
        /// <summary>
        /// 扫描到的蓝牙设备交给页面
        /// </summary>
        public void SendBTToWeb(string devlist)
        {
            // devlist is serialized as a JSON string literal, so quotes or line breaks in it
            // cannot break the script, and the page receives a string. For example, [{"a":1}]
            // arrives as "[{\"a\":1}]".
            windowObj.execJs(ExecJsWindow.MainWindow, "top.window.topParentVue.receiveBTDevList(" + JsonConvert.SerializeObject(devlist) + ")");
        }

        public void BTSendMsg(int msgType, string msg)
        {
            // msgType is cast to GateWayMsgTypeEnum without a range check; the same holds for
            // SipSendMsg and WorkPhoneSendMsg.
            BTCallerHelper.getInstance(windowObj).SendMsg((GateWayMsgTypeEnum)msgType, msg);
        }

        public void ScanBtDev()
        {
            BTCallerHelper.getInstance(windowObj).ScanBtDev();
        }

        public void BindBtDev(string devJson)
        {
            BTCallerHelper.getInstance(windowObj).CallBindBtDev(JsonConvert.DeserializeObject<BTDevInfo>(devJson));
        }

        public void DisBindBtDev()
        {
            BTCallerHelper.getInstance(windowObj).CallDisBindBtDev();
        }

        public void BTCall(string msg)
        {
            BTCallerHelper.getInstance(windowObj).handleBTDevCall(msg);
        }

        public void BTEndCall()
        {
            BTCallerHelper.getInstance(windowObj).handleBTDevEndCall();
        }

        public void SipRegister(string ip, string username, string pwd)
        {
            SipHelper.getInstance(windowObj).InitRegisterInfo(ip, username, pwd);
        }

        public void SipSendMsg(int msgType, string msg)
        {
            SipHelper.getInstance(windowObj).SendMsg((GateWayMsgTypeEnum)msgType, msg);
        }

        public void WorkPhoneSendMsg(int msgType, string msg)
        {
            WorkPhoneHelper.getInstance(windowObj).SendMsg((GateWayMsgTypeEnum)msgType, msg);
        }

        /// <summary>
        /// 经 USB 连接的手机拨号、挂断
        /// </summary>
        public void AdbSendMessage(string msg)
        {
            // When userId has no value, Nullable.ToString gives an empty string, and that is what
            // gets passed.
            adbHelper.SendMessage(windowObj, windowObj.userId.ToString(), msg);
        }

        /// <summary>
        /// 手机通话中等待手机上传的录音（pid 为 0 时全部）
        /// </summary>
        public string GetMobileFileHistory(int pid)
        {
            return Utils.ResponseUrlStr("", BTCallerService.GetMobileFileHistory(pid));
        }
        #endregion
    }
}
