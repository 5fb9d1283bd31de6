using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using BrariTia.Base;
using BrariTia.Call;
using BrariTia.ClientEnum;
using BrariTia.Entity;
using BrariTia.Helper;
using BrariTia.Model;
using BrariTia.Services;
using melmeRex;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrariTia
{
    /// <summary>
    /// 主窗口：接收登录程序交来的登录（Token.dll = token|serverid），显示网页应用
    /// </summary>
    public partial class MainWindow : Window
    {
        public int? userId = 0;
        public string userIdSec = string.Empty;
        public int? companyId = 0;
        public int? isElectric = 0;
        public bool isShowBTStep = false;
        public EntityFromPCClient userInfo = new EntityFromPCClient();
        public string token = string.Empty;
        public string serverId = string.Empty;

        public double RatioX = 1;
        public double RatioY = 1;

        public ScriptCallbackManager scriptCallbackManager;
        public Kehu51Socket kehu51Socket;
        public Kehu51Socket_USB kehu51SocketUSB;
        public NoticeWindow noticeWindow;
        public System.Windows.Forms.NotifyIcon notifyIcon;
        public System.Drawing.Icon BTnotifyIcon;
        public BTStateEnum BTnotifyIconState = BTStateEnum.UnIniti;
        public MainManage MainManage;
        public MainModel MainModel = new MainModel();

        private DispatcherTimer fileTimer;
        private bool hasLogin;

        public MainWindow()
        {
            InitializeComponent();
            ShowWindow.MainWindow = this;
            PrintService.InitTable();
            BTCallerService.InitTable();
            FileService.InitTable();
            hasLogin = ReadLogin();
            MainManage = new MainManage(this);
            scriptCallbackManager = new ScriptCallbackManager(Name, "");
            noticeWindow = new NoticeWindow(this);
            InitNotifyIcon();
        }

        /// <summary>
        /// 读取登录：Token.dll（token|serverid）；快速登录时 token 取自保存的登录。网页地址随之设置，所以在各窗口之前读取
        /// </summary>
        public bool ReadLogin()
        {
            string tokenFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Token.dll");
            if (File.Exists(tokenFile))
            {
                string[] values = File.ReadAllText(tokenFile).Split('|');
                token = values[0];
                serverId = values.Length > 1 ? values[1] : string.Empty;
            }
            if (string.IsNullOrEmpty(token))
            {
                token = PubManage.GetLoginToken();
            }
            if (TelroVel.Constant.IsLocal)
            {
                Constant.WebUrl = "http://local.crm.example";
                Constant.Web2Url = "http://local2.crm.example";
            }
            else
            {
                Constant.WebUrl = string.Format(TelroVel.Constant.WebUrl, serverId);
                Constant.Web2Url = string.Format(TelroVel.Constant.Web2Url, serverId);
            }
            return !string.IsNullOrEmpty(token);
        }

        /// <summary>
        /// 获取登录用户信息，并保存登录（token-uuid）供自动登录使用
        /// </summary>
        public bool LoadUserInfo()
        {
            var responseResult = JsonConvert.DeserializeObject<ResponseUrlInfo>(Utils.Get(string.Format("{0}/Api/NewClient/GetUserInfo.aspx?token={1}", Constant.Web2Url, token)));
            if (!responseResult.st)
            {
                return false;
            }
            userInfo = JsonConvert.DeserializeObject<EntityFromPCClient>(JsonConvert.SerializeObject(responseResult.data));
            userId = userInfo.userId;
            userIdSec = userInfo.userIdSec;
            companyId = userInfo.companyId;
            isElectric = userInfo.isElectric;
            MainModel.Admin = userInfo.teamCreateManID > 0 && userInfo.teamCreateManID == userInfo.userId;
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Microsoft.Web.Cache.dll"), token + "-" + PubManage.GetUUID());
            return true;
        }

        /// <summary>
        /// 登录失效：删除保存的登录，回到登录程序
        /// </summary>
        public void BackToLogin()
        {
            PubManage.DeleteCache();
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "OpenLogin.dll"), string.Empty);
            // 登录程序见到 OpenLogin.dll 时结束本程序并删除标记
            System.Diagnostics.Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TelroVel.exe"));
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            var source = PresentationSource.FromVisual(this);
            if (source != null)
            {
                RatioX = source.CompositionTarget.TransformToDevice.M11;
                RatioY = source.CompositionTarget.TransformToDevice.M22;
            }
            bool login = false;
            try
            {
                login = hasLogin && await Task.Run(LoadUserInfo);
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex.ToString());
            }
            if (!login)
            {
                BackToLogin();
                return;
            }

            string webView2Dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WebView2");
            if (Directory.Exists(webView2Dir) && Constant.CoreWebView2Environment == null)
            {
                Constant.CoreWebView2Environment = await Microsoft.Web.WebView2.Core.CoreWebView2Environment.CreateAsync(webView2Dir);
            }
            new WebViewHelper(this).Init(MainWebView);
            await WebViewHelper.InitWebView(MainWebView, "winformBrower", scriptCallbackManager);
            await MainWebView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync(Constant.INIT_JS);
            MainWebView.CoreWebView2.Navigate(string.Format("{0}/App/PCClientMain.aspx?token={1}", Constant.WebUrl, token));

            NoticeWindowHelper.getInstance(this).LogonSucess();
            CallRecordrHelper.getInstance(this).StartUpload();

            fileTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            // 每秒也启动上传队列：列表中“继续”的、重启前排队的与队列结束时才加入的上传
            fileTimer.Tick += (s, args) =>
            {
                CheckLauncherFiles();
                FileUpDownHelper.getInstance(this).Start();
            };
            fileTimer.Start();

            // 网关连接建立后，其余部分才经它发送
            await InitKehu51Socket();
            new USBDevice().InitializeHook(this);
            // 已插着的蓝牙适配器和手机：启动时检查一次，之后随设备插拔（USBDevice）
            _ = Task.Run(() => InstallBTDeviceHelper.getInstance(this).AutoRun(false));
            _ = Task.Run(() => UsbInitMobileServer(null));
        }

        #region 托盘
        private void InitNotifyIcon()
        {
            notifyIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = Properties.Resources.app_icon,
                Text = "客户无忧",
                Visible = true
            };
            notifyIcon.MouseDoubleClick += (s, e) => ShowMain();
            notifyIcon.ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip();
            notifyIcon.ContextMenuStrip.Items.Add("打开主界面", null, (s, e) => ShowMain());
            notifyIcon.ContextMenuStrip.Items.Add("退出", null, (s, e) => ExitApp());
        }

        public void ShowMain()
        {
            this.Show();
            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
            }
            this.Activate();
        }
        #endregion

        #region 网关
        /// <summary>
        /// 连接网关（不占用窗口线程）
        /// </summary>
        private Task InitKehu51Socket()
        {
            return Task.Run(() =>
            {
                var socket = new Kehu51Socket(Kehu51SocketDevice.PcClient, userId ?? 0);
                // 消息在接收线程上到达，交给窗口线程处理
                socket.OnReceiveMsg += (msgObj) => Dispatcher.BeginInvoke(new Action(() => Kehu51Socket_OnReceiveMsg(msgObj)));
                socket.OnError += (msg) => Utils.WriteLog(msg);
                kehu51Socket = socket;
                socket.Conn();
            });
        }

        /// <summary>
        /// 按消息类型分发：SIP、内线分机、更新服务的下载通知，其余交给蓝牙服务
        /// </summary>
        public void Kehu51Socket_OnReceiveMsg(Kehu51SocketMsgInfo msgObj)
        {
            int.TryParse(msgObj.msgtype, out int msgtype);
            GateWayMsgTypeEnum type = (GateWayMsgTypeEnum)msgtype;
            switch (type)
            {
                case GateWayMsgTypeEnum.SIP_SocketConn:
                case GateWayMsgTypeEnum.SIP_CallOut:
                case GateWayMsgTypeEnum.SIP_CallConn:
                case GateWayMsgTypeEnum.SIP_CallHangup:
                case GateWayMsgTypeEnum.SIP_ErrorMsg:
                    SipHelper.getInstance(this).ReceiveMsg(type, msgObj.msg);
                    break;
                case GateWayMsgTypeEnum.WorkPhone_SocketConn:
                case GateWayMsgTypeEnum.WorkPhone_CallOut:
                case GateWayMsgTypeEnum.WorkPhone_CallConn:
                case GateWayMsgTypeEnum.WorkPhone_CallHangup:
                case GateWayMsgTypeEnum.WorkPhone_ErrorMsg:
                    WorkPhoneHelper.getInstance(this).ReceiveMsg(type, msgObj.msg);
                    break;
                case GateWayMsgTypeEnum.Notice_Downloading:
                case GateWayMsgTypeEnum.Notice_DownloadSucess:
                case GateWayMsgTypeEnum.Notice_DownloadError:
                    NoticeDTO noticeDTO = new NoticeDTO { id = JObject.Parse(msgObj.msg).Value<string>("uuid") ?? string.Empty };
                    NoticeWindowHelper.getInstance(this).ReceiveMsg(type, noticeDTO);
                    break;
                case GateWayMsgTypeEnum.BTCallInNew:
                    // 蓝牙来电：与其它蓝牙通话状态一样，Msg 为来电的 BTMsgCallerDTO
                    BTMsgCallerDTO caller = JsonConvert.DeserializeObject<BTMsgCallerDTO>(JsonConvert.DeserializeObject<AdbMsgEntity>(msgObj.msg).Msg);
                    NoticeWindowHelper.getInstance(this).ReceiveMsg(type, new NoticeDTO { id = NoticeWindowHelper.BTCallMsgID, title = caller.pid == 0 ? "未知呼叫" : caller.linkmanname + "[" + caller.cusname + "]", subtitle = caller.telshow });
                    break;
                default:
                    BTCallerHelper.getInstance(this).ReceiveMsg(msgObj);
                    break;
            }
        }
        #endregion

        #region USB 手机
        /// <summary>
        /// 定时检查手机是否经 USB 连接（找到后 adbHelper.IsMobileOnLine 停止定时器），连接后建立 USB 通道
        /// </summary>
        public void UsbInitMobileServer(object state)
        {
            if (!adbHelper.IsMobileOnLine())
            {
                return;
            }
            if (kehu51SocketUSB == null)
            {
                kehu51SocketUSB = new Kehu51Socket_USB(this);
            }
            kehu51SocketUSB.OnReceive -= Kehu51SocketUSB_OnReceive;
            kehu51SocketUSB.OnReceive += Kehu51SocketUSB_OnReceive;
            kehu51SocketUSB.OnConnChange -= Kehu51SocketUSB_OnConnChange;
            kehu51SocketUSB.OnConnChange += Kehu51SocketUSB_OnConnChange;
            kehu51SocketUSB.Conn();
        }

        /// <summary>
        /// 手机发来的消息（PushserverInfo）交给页面
        /// </summary>
        private void Kehu51SocketUSB_OnReceive(string msg)
        {
            CallData2WindowHelper.getInstance(this).WindowReceiveMsg_PushServer(msg);
        }

        /// <summary>
        /// USB 或推送方式变化时告知页面
        /// </summary>
        private void Kehu51SocketUSB_OnConnChange(bool isconn)
        {
            execJs(ExecJsWindow.MainWindow, $"top.window.notification && top.window.notification.usbConnChange && top.window.notification.usbConnChange({(isconn ? "true" : "false")})");
        }
        #endregion

        #region 登录程序交来的文件
        /// <summary>
        /// LINK_ARGUMENTS：showmain 显示主窗口，im（桌面快捷方式）打开消息窗口，链接在主窗口打开；UPLOAD_FILE、LINK_APP：逐行交给上传
        /// </summary>
        public void CheckLauncherFiles()
        {
            string linkFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Constant.LINK_ARGUMENTS);
            if (File.Exists(linkFile))
            {
                string link = File.ReadAllText(linkFile).Trim();
                File.Delete(linkFile);
                ShowMain();
                if (link == "im")
                {
                    scriptCallbackManager.OpenImWindow();
                }
                else if (link != "showmain" && Uri.TryCreate(link, UriKind.Absolute, out Uri uri) && MainWebView.CoreWebView2 != null)
                {
                    MainWebView.CoreWebView2.Navigate(uri.ToString());
                }
            }
            foreach (string path in TakeLines(Constant.UPLOAD_FILE))
            {
                MainManage.AddUpload(path, false);
            }
            foreach (string path in TakeLines(Constant.LINK_APP))
            {
                MainManage.AddUpload(path, true);
            }
        }

        /// <summary>
        /// 读出队列文件的各行并删除文件
        /// </summary>
        public static string[] TakeLines(string name)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
            if (!File.Exists(file))
            {
                return new string[0];
            }
            string[] lines = File.ReadAllLines(file).Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();
            File.Delete(file);
            return lines;
        }
        #endregion

        /// <summary>
        /// 在主页面或指定窗口执行脚本
        /// </summary>
        public void execJs(ExecJsWindow window, string js, string windowName = "")
        {
            this.Dispatcher.BeginInvoke(new Action(async () =>
            {
                try
                {
                    switch (window)
                    {
                        case ExecJsWindow.MainWindow:
                            if (MainWebView.CoreWebView2 != null)
                                await MainWebView.CoreWebView2.ExecuteScriptAsync(js);
                            break;
                        case ExecJsWindow.CallWindow:
                            ShowWindow.CallWindow?.execJs(js);
                            break;
                        case ExecJsWindow.ImWindow:
                            ShowWindow.ImWindow?.execJs(js);
                            break;
                        case ExecJsWindow.PubWindow:
                            ShowWindow.PubWindows.FirstOrDefault(x => x.ID == windowName)?.execJs(js);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(ex.ToString());
                }
            }));
        }

        /// <summary>
        /// 显示通知窗口 ms 毫秒
        /// </summary>
        public void ShowNoticeWindow(int ms, NoticeDTO dto)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                noticeWindow.Show();
                DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ms) };
                timer.Tick += (s, e) =>
                {
                    timer.Stop();
                    noticeWindow.Hide();
                };
                timer.Start();
            }));
        }

        /// <summary>
        /// 打开蓝牙扫描连接页
        /// </summary>
        public void gotoBTScanConnectPage()
        {
            ShowMain();
            execJs(ExecJsWindow.MainWindow, "top.window.topParentVue.gotoBTScanConnectPage()");
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            ExitApp();
        }

        /// <summary>
        /// 退出：隐藏的窗口（通知窗口会取消关闭）会让进程继续，所以直接结束进程
        /// </summary>
        public void ExitApp()
        {
            if (notifyIcon != null)
            {
                notifyIcon.Visible = false;
                notifyIcon.Dispose();
            }
            BTCallerHelper.Exit();
            SipHelper.Exit();
            WorkPhoneHelper.Exit();
            Environment.Exit(0);
        }
    }
}
