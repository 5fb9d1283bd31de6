/*
 * Runs a login window with three modes: QR scan, SMS code and password. The integer in loginType
 * picks the mode, and SetLogin shows it. In QR mode, a background task polls the server. A timeout
 * brings a fresh code, and a scan leads to QrLogin. SMS and password logins first call LoginCheck.
 * It stores the session token and can open a company picker, a create/join window or an error
 * message. Only GotoType 0 goes on to the full login request. Every successful path ends in Login,
 * which writes the token and server id beside the executable, starts the main program and closes
 * this window. Background threads reach the UI only through the Dispatcher.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace TelroVel
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 0：扫码登录，1：短信登录，3：密码登录
        /// </summary>
        public int loginType;

        /// <summary>
        /// Assembly version with its last part trimmed in Window_Loaded. It is sent as versionno,
        /// and with its dots removed as versionid.
        /// </summary>
        private string version;
        /// <summary>
        /// True while the CountDown worker is running its 60-second resend timer.
        /// OpenVerify_PreviewMouseLeftButtonUp ignores clicks while it is set.
        /// </summary>
        private bool isCountDown;
        /// <summary>
        /// Makes sure QrLogin is called at most once per QR code. GetQrCode resets it each time it
        /// fetches a new code.
        /// </summary>
        private bool isQRCodeScanPass;
        /// <summary>
        /// The polling loop in CheckScan runs while this is false. GetQrCode clears it just before
        /// it starts a new poll.
        /// </summary>
        private bool stop;
        /// <summary>
        /// Token of the QR code now on screen. CheckScan sends it on every poll, and QrLogin
        /// receives it.
        /// </summary>
        private string qrtoken = "";
        /// <summary>
        /// Session token taken from the last response that LoginCheck parsed. ChangeCompany sends
        /// it when the user picks a company.
        /// </summary>
        private string token = string.Empty;
        /// <summary>
        /// Replaced with a new collection by LoginCheck when the server returns GotoType 3. Because
        /// the reference changes, ItemsSource is set again each time.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<UserCompanyInfo> CompanyList = new System.Collections.ObjectModel.ObservableCollection<UserCompanyInfo>();

        public MainWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            // Restores the user name that Login saves after a successful password login (loginType
            // 3), if that file exists.
            if (System.IO.File.Exists(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Microsoft.Web.TempName.dll")))
            {
                UserNameTextBox.Text = System.IO.File.ReadAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Microsoft.Web.TempName.dll"));
            }
            AutoLogin.IsChecked = Utils.IsAutoLogin();
            //获取程序版本号
            version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            version = version.Substring(0, version.Length - 2);
            // loginType starts at 0, so SetLogin fetches a QR code over the network here. Any
            // exception is logged instead of stopping the window from loading.
            try
            {
                //初始化登录方式
                SetLogin();
            }
            catch (Exception ex)
            {
                Utils.WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// 移动窗口
        /// </summary>
        private void dragLabel_MouseMove(object sender, MouseEventArgs e)
        {
            // WPF's DragMove throws unless the left button is down, so the call is guarded.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();//调用拖动API
            }
        }

        /// <summary>
        /// 切换登录方式
        /// </summary>
        private void LoginType_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The Border's Tag holds the mode number (0, 1 or 3). A tag that is not a number is
            // ignored. Clicking the mode that is already active does nothing, so nothing is
            // rebuilt or refetched.
            if (int.TryParse(((Border)sender).Tag.ToString(), out int type))
            {
                if (loginType != type)
                {
                    loginType = type;
                    SetLogin();
                }
            }
        }

        /// <summary>
        /// 设置显示登录方式
        /// </summary>
        private void SetLogin()
        {
            // First resets all three tabs to the grey inactive style with their content hidden.
            // The switch then highlights only the selected tab. Any other loginType value leaves
            // everything hidden.
            TipBorder.Visibility = Visibility.Hidden;

            QrBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F7F7F7"));
            QrText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A5A6A7"));
            QrContent.Visibility = Visibility.Hidden;

            PwdBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F7F7F7"));
            PwdText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A5A6A7"));
            PwdContent.Visibility = Visibility.Hidden;

            MsgBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F7F7F7"));
            MsgText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#A5A6A7"));
            MsgContent.Visibility = Visibility.Hidden;

            switch (loginType)
            {
                case 0:
                    QrContent.Visibility = Visibility.Visible;
                    // A QR code is fetched only while QrImage is still empty. After that, the
                    // polling started by GetQrCode replaces the image when the code times out.
                    if (QrImage.Source == null)
                    {
                        GetQrCode();
                    }

                    QrBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                    QrText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
                    break;
                case 1:
                    // The tip border is shown for the SMS and password modes and stays hidden in
                    // QR mode.
                    TipBorder.Visibility = Visibility.Visible;
                    MsgContent.Visibility = Visibility.Visible;
                    MsgBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                    MsgText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));

                    // Focus goes to the mobile box if it is empty, otherwise to the code box. The
                    // password mode below does the same with its own two fields.
                    if (MobileTextBox.Text == "")
                    {
                        MobileTextBox.Focus();
                    }
                    else
                    {
                        CodeTextBox.Focus();
                    }
                    break;
                case 3:
                    TipBorder.Visibility = Visibility.Visible;
                    PwdContent.Visibility = Visibility.Visible;
                    PwdBorder.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                    PwdText.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#000000"));
                    if (UserNameTextBox.Text == "")
                    {
                        UserNameTextBox.Focus();
                    }
                    else
                    {
                        PassWordTextBox.Focus();
                    }
                    break;
            }
        }

        /// <summary>
        /// 更新用户名及登录按钮状态
        /// </summary>
        private void UserNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The placeholder text shows only while the box is empty. The other TextChanged and
            // PasswordChanged handlers follow the same pattern.
            UserNamePlaceholder.Visibility = string.IsNullOrEmpty(UserNameTextBox.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 用户名输入回车跳转密码
        /// </summary>
        private void UserNameTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                PassWordTextBox.Focus();
            }
        }

        private void PassWordTextBox_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Selects the whole password on focus, so typing replaces it instead of adding to it.
            PassWordTextBox.SelectAll();
        }

        /// <summary>
        /// 更新密码及登录按钮状态
        /// </summary>
        private void PassWordTextBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            PassWordPlaceholder.Visibility = string.IsNullOrEmpty(PassWordTextBox.Password) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 密码输入回车执行登录
        /// </summary>
        private void PassWordTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter submits the login. The handler is called with null arguments because
                // PwdLogin_Click never reads them.
                PwdLogin_Click(null, null);
            }
        }

        /// <summary>
        /// 更新手机号及登录按钮状态
        /// </summary>
        private void MobileTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            MobilePlaceholder.Visibility = string.IsNullOrEmpty(MobileTextBox.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 更新验证码及登录按钮状态
        /// </summary>
        private void CodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CodePlaceholder.Visibility = string.IsNullOrEmpty(CodeTextBox.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 手机号输入回车跳转验证码
        /// </summary>
        private void MobileTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // With the mobile number filled in and the code still empty, MsgLogin_Click only
                // moves focus to the code box. So Enter here works as "go to the code box".
                MsgLogin_Click(null, null);
            }
        }

        /// <summary>
        /// 验证码输入回车执行登录
        /// </summary>
        private void CodeTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                MsgLogin_Click(null, null);
            }
        }

        /// <summary>
        /// 滑动验证码结果更改
        /// </summary>
        private void Verify_ResultChanged(object sender, RoutedEventArgs e)
        {
            // The slider control passes its result as a boxed bool in OriginalSource. True means
            // the slide check passed.
            if ((bool)e.OriginalSource)
            {
                try
                {
                    if (string.IsNullOrEmpty(MobileTextBox.Text))
                    {
                        ShowMessage("请输入手机号！");
                        return;
                    }
                    if (!Utils.IsMobilePhone(MobileTextBox.Text))
                    {
                        ShowMessage("手机号格式不正确！");
                        return;
                    }
                    // The same tick value goes into the hashed text and into the t parameter. Each
                    // request therefore carries the time together with the signature built from
                    // it.
                    long t = DateTime.Now.Ticks;
                    // This local token hides the field of the same name, so the session token is
                    // not changed by sending an SMS.
                    string token = Utils.Md532(String.Format("telrovel{0}{1}", MobileTextBox.Text, t), true);
                    var responseResult = JsonConvert.DeserializeObject<ResponseUrlInfo>(HttpUtils.Get(String.Format("{0}/API/Login/LoginSendSMS.aspx?mobilephone={1}&token={2}&t={3}", Constant.CenterApi, MobileTextBox.Text, token, t)));
                    if (responseResult.st)
                    {
                        ShowMessage("验证码已发送！");
                        //发送验证码成功关闭验证码窗口
                        VerifyContent.Visibility = Visibility.Hidden;
                        // Starts the 60-second timer that locks the resend label.
                        CountDown();
                    }
                    else
                    {
                        ShowMessage(responseResult.errormsg);
                    }
                }
                catch (Exception)
                {
                    // Any exception here, whether from the network or from a response that cannot
                    // be parsed, ends in this general message.
                    ShowMessage("验证码发送失败，请稍后再试");
                }
            }
            else
            {
                ShowMessage("验证码发送失败，请重试！");
            }
        }

        /// <summary>
        /// Counts down on a BackgroundWorker thread, so the one-second sleeps do not block the UI.
        /// Each label update is sent through Dispatcher.Invoke.
        /// </summary>
        private void CountDown()
        {
            BackgroundWorker bg = new BackgroundWorker();
            bg.DoWork += new DoWorkEventHandler((object o, DoWorkEventArgs args) =>
            {
                isCountDown = true;
                // The label shows 60, 59 and so on down to 1, one second apart. It then goes back
                // to its prompt and the lock is cleared.
                int s = 60;
                while (s > 0)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        OpenVerify.Text = string.Format("{0} 秒后重试", s);
                    });
                    s--;
                    System.Threading.Thread.Sleep(1000);
                }
                this.Dispatcher.Invoke(() =>
                {
                    OpenVerify.Text = "获取验证码";
                });
                isCountDown = false;
            });
            bg.RunWorkerAsync();
        }

        /// <summary>
        /// 打开滑动窗口
        /// </summary>
        private void OpenVerify_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Clicks are ignored while the resend timer is running.
            if (isCountDown)
            {
                return;
            }

            if (string.IsNullOrEmpty(MobileTextBox.Text))
            {
                ShowMessage("请输入手机号！");
                return;
            }

            VerifyContent.Visibility = Visibility.Visible;
            // The task calls back into the UI thread, which is busy with this handler. So
            // Verify.Restart runs only after this handler returns and the verify panel has been
            // made visible.
            Task task = new Task(() =>
            {
                this.Dispatcher.Invoke(() =>
                {
                    Verify.Restart();
                });
            });
            task.Start();
        }

        /// <summary>
        /// 显示消息
        /// </summary>
        /// <param name="message">消息内容</param>
        private void ShowMessage(string message)
        {
            // Dispatcher.Invoke lets any thread call this. It also hides the loading overlay, so a
            // failed request does not leave the spinner showing.
            this.Dispatcher.Invoke(() =>
            {
                LoadingContent.Visibility = Visibility.Hidden;
                // Errors go to the company popup's own text while that popup is open. Otherwise
                // they go to the main error line.
                if (SelectCompanyPopup.IsOpen)
                {
                    SelectCompanyError.Text = message;
                    // A pool task waits 3 s and then clears the text on the UI thread. The same is
                    // done for the main error line below.
                    Task task = new Task(() =>
                    {
                        System.Threading.Thread.Sleep(3000);
                        this.Dispatcher.Invoke(() =>
                        {
                            SelectCompanyError.Text = string.Empty;
                        });
                    });
                    task.Start();
                }
                else
                {
                    ErrorMsg.Text = message;
                    Task task = new Task(() =>
                    {
                        System.Threading.Thread.Sleep(3000);
                        this.Dispatcher.Invoke(() =>
                        {
                            ErrorMsg.Text = string.Empty;
                        });
                    });
                    task.Start();
                }
            });
        }

        /// <summary>
        /// 关闭窗口
        /// </summary>
        private void CloseWindow_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        #region 扫码登录

        /// <summary>
        /// 获取二维码
        /// </summary>
        private void GetQrCode()
        {
            // Called on the UI thread from SetLogin and on a pool thread from CheckScan. That is
            // why the image is assigned through the Dispatcher.
            isQRCodeScanPass = false;
            //生成二维码
            var responseResult = JsonConvert.DeserializeObject<ResponseUrlInfo>(HttpUtils.Get(string.Format("{0}/API/QRCode/Login/Create.aspx?sourceaction=4&t={1}", Constant.CenterApi, DateTime.Now.Ticks)));
            if (responseResult.st)
            {
                // Converts the loosely typed data into QrCreateInfo by writing it to JSON and
                // reading it back. QrLogin and the other logins convert their data the same way.
                QrCreateInfo qrcode = JsonConvert.DeserializeObject<QrCreateInfo>(JsonConvert.SerializeObject(responseResult.data));
                var qrsource = Utils.Base64StringToImageSource(qrcode.imageData);
                this.Dispatcher.Invoke(new Action(() =>
                {
                    QrImage.Source = qrsource;
                }));
                // The new token is stored and stop is cleared before CheckScan starts, so the new
                // polling loop checks the new code.
                qrtoken = qrcode.token;
                stop = false;
                CheckScan();
            }
            else
            {
                // On failure QrImage stays null, so switching back to QR mode tries again.
                ShowMessage(responseResult.errormsg);
            }
        }

        /// <summary>
        /// 检查扫描状态
        /// </summary>
        private void CheckScan()
        {
            // Polls on a pool thread until the code times out, is scanned or the server reports an
            // error. Each of these exits ends this task, and GetQrCode starts a new one where
            // needed, so only one loop polls at a time.
            Task task = new Task(() =>
            {
                while (!stop)
                {
                    var responseResult = JsonConvert.DeserializeObject<ResponseUrlInfo>(HttpUtils.Get(string.Format("{0}/API/QRCode/Login/Check.aspx?token={1}&t={2}", Constant.CenterApi, qrtoken, DateTime.Now.Ticks)));
                    if (responseResult.st)
                    {
                        QrCheckInfo qrCheck = JsonConvert.DeserializeObject<QrCheckInfo>(JsonConvert.SerializeObject(responseResult.data));
                        if (qrCheck.istimeout)
                        {
                            // GetQrCode shows a fresh code and starts a new polling task, so this
                            // task returns.
                            GetQrCode();
                            return;
                        }
                        else
                        {
                            if (qrCheck.isscan)
                            {
                                // The flag makes the first scan trigger QrLogin exactly once.
                                if (!isQRCodeScanPass)
                                {
                                    isQRCodeScanPass = true;
                                    QrLogin(qrtoken);
                                    return;
                                }
                            }
                            else
                            {
                                // Waits 2 s between polls only while the code has not been
                                // scanned.
                                System.Threading.Thread.Sleep(2000);
                            }
                        }
                    }
                    else
                    {
                        ShowMessage(responseResult.errormsg);
                        // After an error, the message is shown and polling starts over with a
                        // brand-new code.
                        GetQrCode();
                        return;
                    }
                }
            });
            task.Start();
        }

        /// <summary>
        /// 二维码登录
        /// </summary>
        private void QrLogin(string token)
        {
            // Shows the loading overlay on the UI thread, because QrLogin is called from the
            // polling task.
            this.Dispatcher.Invoke(new Action(() =>
            {
                LoadingContent.Visibility = Visibility.Visible;
            }));
            Task task = new Task(() =>
            {
                string uri = Constant.CenterApi + "/API/QRCode/Login/Login.aspx";
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("token", token);
                dic.Add("sourceaction", "4");
                dic.Add("newclient", "1");
                dic.Add("isclient", "1");
                dic.Add("deviceid", Utils.GetDeviceID());
                // The device name sent is the host name from resolving "localhost", which is the
                // same value used by every other login request here.
                dic.Add("devicename", Dns.GetHostEntry("localhost").HostName);
                dic.Add("versionno", version);
                // versionid is the version without dots, for example "1.2.3" becomes "123".
                dic.Add("versionid", version.Replace(".", ""));
                dic.Add("os", Utils.GetOperatingSystem());
                dic.Add("pcclientuuid", Utils.GetUUID());
                var responseResult = JsonConvert.DeserializeObject<ResponseUrlInfo>(HttpUtils.Post(uri, dic));
                if (responseResult.st)
                {
                    LoginReturnInfo returnInfo = JsonConvert.DeserializeObject<LoginReturnInfo>(JsonConvert.SerializeObject(responseResult.data));
                    // Called on the pool thread. Login itself switches to the UI thread for the
                    // work that needs it.
                    Login(returnInfo.teamdata.token, returnInfo.teamdata.serverid);
                }
                else
                {
                    ShowMessage(responseResult.errormsg);
                }
            });
            task.Start();
        }

        #endregion

        #region 密码登录

        /// <summary>
        /// 密码登录
        /// </summary>
        private void PwdLogin_Click(object sender, RoutedEventArgs e)
        {
            // The field values are read here on the UI thread, because the task below must not
            // touch the controls.
            string username = UserNameTextBox.Text;
            string password = PassWordTextBox.Password;
            if (string.IsNullOrEmpty(username))
            {
                UserNameTextBox.Focus();
                return;
            }
            if (string.IsNullOrEmpty(password))
            {
                PassWordTextBox.Focus();
                return;
            }
            LoadingContent.Visibility = Visibility.Visible;
            Task task = new Task(() =>
            {
                // The password is hashed with Utils.Md532 and sent with ismd5 set, with logintype
                // 3 for password mode. Only GotoType 0 from LoginCheck goes on to the real login.
                if (LoginCheck(username, Utils.Md532(password, true), 3, true))
                {
                    string pcclient = Utils.GetUUID();
                    //用户登录
                    var responseResult = JsonConvert.DeserializeObject<ResponseUrlInfo>(HttpUtils.Post(Constant.CenterApi + "/API/PCClient/userlogin_newclient.aspx?username=" + Uri.EscapeDataString(username) + "&password=" + Utils.Md532(password, true) + "&logintype=3&deviceid=" + Utils.GetDeviceID() + "&devicename=" + Dns.GetHostEntry("localhost").HostName + "&sourceAction=4&versionno=" + version + "&versionid=" + version.Replace(".", "") + "&os=" + Utils.GetOperatingSystem() + "&pcclientuuid=" + pcclient, string.Empty, true));
                    if (responseResult.st)
                    {
                        LoginReturnInfo returnInfo = JsonConvert.DeserializeObject<LoginReturnInfo>(JsonConvert.SerializeObject(responseResult.data));
                        // If the server asks for a dynamic password, a DynamicWindow opens instead
                        // of Login running.
                        if (returnInfo.teamdata.redirect == "dynamicpassword")
                        {
                            ToDynamicPassword(returnInfo.teamdata.serverid, returnInfo.teamdata.userid);
                            return;
                        }
                        else if (returnInfo.GotoType == 0)//登录成功
                        {
                            Login(returnInfo.teamdata.token, returnInfo.teamdata.serverid);
                        }
                        else if (returnInfo.GotoType == 1)//异常消息
                        {
                            ShowMessage(returnInfo.ErrorMsg);
                        }
                    }
                    else
                    {
                        ShowMessage(responseResult.errormsg);
                    }
                }
                else
                {
                    // On a false result, the overlay is hidden here. Some of LoginCheck's branches
                    // have already hidden it through ShowMessage.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        LoadingContent.Visibility = Visibility.Hidden;
                    }));
                }
            });
            task.Start();
        }

        /// <summary>
        /// Points Constant.WebUrl and Web2Url at fixed local addresses when IsLocal is set.
        /// Otherwise it fills the format strings with the server id. It then opens a DynamicWindow
        /// owned by this window.
        /// </summary>
        public void ToDynamicPassword(string serverid, int userid)
        {
            if (Constant.IsLocal)
            {
                Constant.WebUrl = "http://local.crm.example";
                Constant.Web2Url = "http://local2.crm.example";
            }
            else
            {
                Constant.WebUrl = string.Format(Constant.WebUrlFormat, serverid);
                Constant.Web2Url = string.Format(Constant.Web2UrlFormat, serverid);
            }

            // The window is created through the Dispatcher, because callers include pool-thread
            // tasks.
            this.Dispatcher.Invoke(() =>
            {
                DynamicWindow dw = new DynamicWindow(this, userid);
                dw.Owner = this;
                dw.Show();
                dw.Activate();
            });
        }

        /// <summary>
        /// Closes the given DynamicWindow and opens a fresh one for the same user, owned by this
        /// window. It touches windows directly, so it must be called on the UI thread.
        /// </summary>
        public void ReShowDynamicWindow(DynamicWindow dynamicWindow, int userid)
        {
            dynamicWindow.Close();
            DynamicWindow dw = new DynamicWindow(this, userid);
            dw.Owner = this;
            dw.Show();
        }

        #endregion

        #region 短信登录

        /// <summary>
        /// 短信登录
        /// </summary>
        private void MsgLogin_Click(object sender, RoutedEventArgs e)
        {
            string mobile = MobileTextBox.Text;
            string code = CodeTextBox.Text;
            if (string.IsNullOrEmpty(mobile))
            {
                MobileTextBox.Focus();
                return;
            }
            if (string.IsNullOrEmpty(code))
            {
                CodeTextBox.Focus();
                return;
            }
            LoadingContent.Visibility = Visibility.Visible;
            Task task = new Task(() =>
            {
                // The SMS code is sent unhashed with ismd5 false and logintype 1. Unlike the
                // password path, the login response is not checked for a dynamic-password
                // redirect.
                if (LoginCheck(mobile, code, 1, false))
                {
                    string pcclient = Utils.GetUUID();
                    //用户登录
                    var responseResult = JsonConvert.DeserializeObject<ResponseUrlInfo>(HttpUtils.Post(Constant.CenterApi + "/API/PCClient/userlogin_newclient.aspx?username=" + Uri.EscapeDataString(mobile) + "&password=" + Uri.EscapeDataString(code) + "&logintype=1&deviceid=" + Utils.GetDeviceID() + "&devicename=" + Dns.GetHostEntry("localhost").HostName + "&sourceAction=4&versionno=" + version + "&versionid=" + version.Replace(".", "") + "&os=" + Utils.GetOperatingSystem() + "&pcclientuuid=" + pcclient, string.Empty, true));
                    if (responseResult.st)
                    {
                        LoginReturnInfo returnInfo = JsonConvert.DeserializeObject<LoginReturnInfo>(JsonConvert.SerializeObject(responseResult.data));
                        if (returnInfo.GotoType == 0)//登录成功
                        {
                            Login(returnInfo.teamdata.token, returnInfo.teamdata.serverid);
                        }
                        else if (returnInfo.GotoType == 1)//异常消息
                        {
                            ShowMessage(returnInfo.ErrorMsg);
                        }
                    }
                    else
                    {
                        ShowMessage(responseResult.errormsg);
                    }
                }
                else
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        LoadingContent.Visibility = Visibility.Hidden;
                    }));
                }
            });
            task.Start();
        }

        #endregion

        /// <summary>
        /// 切换账户
        /// </summary>
        private void ChangeCompany_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The clicked Border's DataContext is the UserCompanyInfo item bound by LoginCheck.
            // Only RelationState 2 continues, because the other states that LoginCheck labels are
            // only shown to the user.
            UserCompanyInfo item = (UserCompanyInfo)((Border)sender).DataContext;
            if (item.RelationState != 2)
            {
                return;
            }
            string pcclientuuid = Utils.GetUUID();
            // Uses the session token that LoginCheck stored. This request runs on the UI thread.
            string responseString = HttpUtils.Post(string.Format("{0}/api/Login/ChangeCompany.aspx?token={1}&newclient=1&companyid={2}&isclient=1&deviceid={3}&devicename={4}&versionno={5}&versionid={6}&os={7}&logintype=3&logintypepc=3&pcclientuuid={8}", Constant.CenterApi, token, item.CompanyID, Utils.GetDeviceID(), Dns.GetHostEntry("localhost").HostName, version, version.Replace(".", ""), Utils.GetOperatingSystem(), pcclientuuid), string.Empty, true);
            try
            {
                var result = JsonConvert.DeserializeObject<ResponseUrlInfo>(responseString);
                if (result.st)
                {
                    LoginReturnInfo returnInfo = JsonConvert.DeserializeObject<LoginReturnInfo>(JsonConvert.SerializeObject(result.data));
                    if (returnInfo.teamdata.redirect == "dynamicpassword")
                    {
                        // The company popup is closed before the dynamic password window opens.
                        SelectCompanyPopup.IsOpen = false;
                        ToDynamicPassword(returnInfo.teamdata.serverid, returnInfo.teamdata.userid);
                    }
                    else
                    {
                        Login(returnInfo.teamdata.token, returnInfo.teamdata.serverid);
                    }
                }
                else
                {
                    ShowMessage(result.errormsg);
                }
            }
            catch (Exception)
            {
                // If the response is not valid JSON, the raw response text is shown as the
                // message.
                ShowMessage(responseString);
            }
        }

        /// <summary>
        /// 以账号登录
        /// </summary>
        /// <param name="token"></param>
        /// <param name="serverid"></param>
        public void Login(string token, string serverid)
        {
            // The main program must sit beside this executable. Without it, the user sees a
            // message and nothing is written.
            string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Renbetor_Main.exe");
            if (!File.Exists(path))
            {
                ShowMessage("缺少文件");
                return;
            }
            // The user name is saved only after a password login, and Window_Loaded reads it back
            // later. It is read through the Dispatcher, because Login may run on a pool thread.
            if (loginType == 3)
            {
                this.Dispatcher.Invoke(() =>
                {
                    System.IO.File.WriteAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Microsoft.Web.TempName.dll"), UserNameTextBox.Text);
                });
            }
            //将token和serverid写入配置文件中
            System.IO.File.WriteAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Token.dll"), token + "|" + serverid);
            // Blocks the calling thread for one second between writing the file and starting the
            // process. When ChangeCompany calls this on the UI thread, the window freezes for that
            // second.
            System.Threading.Thread.Sleep(1000);
            System.Diagnostics.Process.Start(path);
            this.Dispatcher.Invoke(() =>
            {
                this.Close();
            });
        }

        /// <summary>
        /// 登录验证
        /// </summary>
        /// <param name="username"></param>
        /// <param name="password"></param>
        /// <param name="logintype"></param>
        private bool LoginCheck(string username, string password, int logintype, bool ismd5)
        {
            // Returns true only for GotoType 0. The username and password are URL-escaped, and
            // ismd5 tells the server whether the password is already hashed.
            string ret = HttpUtils.Post(string.Format("{0}/users/CenterLoginValidate.aspx?username={1}&password={2}&logintype={3}&ismd5={4}&sourceAction=4&isnewlogincheck=1", Constant.CenterApi, Uri.EscapeDataString(username), Uri.EscapeDataString(password), logintype, ismd5 ? 1 : 0), string.Empty, true);

            try
            {
                var result = JsonConvert.DeserializeObject<LoginReturnInfo>(ret);
                // The token is stored from every parsed response before the branching.
                // ChangeCompany later sends it.
                token = result.token;
                if (result.GotoType == 0)
                {
                    return true;
                }
                else if (result.GotoType == 1)
                {
                    ShowMessage(result.ErrorMsg);
                    return false;
                }
                else if (result.GotoType == 2)
                {
                    // GotoType 2 opens CreateJoinWindow with the account id and ms values from the
                    // response, on the UI thread.
                    this.Dispatcher.Invoke(() =>
                    {
                        var createJoinWindow = new CreateJoinWindow(this);
                        createJoinWindow.accountid = result.us;
                        createJoinWindow.ms = result.ms;
                        createJoinWindow.Owner = this;
                        createJoinWindow.Show();
                    });
                    return false;
                }
                else if (result.GotoType == 3)
                {
                    // GotoType 3 prepares each company for the picker. An empty name becomes a
                    // placeholder name, and ShowText is the name's first character. RelationState
                    // -2 to 1 get a label and style, while any other state, including 2, gets
                    // neither.
                    foreach (var item in result.CompanyList)
                    {
                        if (string.IsNullOrEmpty(item.CompanyName))
                        {
                            item.CompanyName = "未知公司";
                        }
                        // The name can't be empty here because of the replacement above, so
                        // Substring(0, 1) always has a character to take. For example, "Blue Sky"
                        // gives "B".
                        item.ShowText = item.CompanyName.Substring(0, 1);
                        switch (item.RelationState)
                        {
                            case -2:
                                item.Info = "拒绝加入";
                                item.Type = "danger";
                                break;
                            case -1:
                                item.Info = "已离职";
                                item.Type = "danger";
                                break;
                            case 0:
                                item.Info = "等待加入";
                                item.Type = "warning";
                                break;
                            case 1:
                                item.Info = "限制登录";
                                item.Type = "info";
                                break;
                        }
                    }
                    this.CompanyList = new System.Collections.ObjectModel.ObservableCollection<UserCompanyInfo>(result.CompanyList);
                    this.Dispatcher.Invoke(() =>
                    {
                        SelectCompanyListBox.ItemsSource = this.CompanyList;
                        SelectCompanyPopup.IsOpen = true;
                    });
                    // The company popup now waits for the user, so the caller gets false and does
                    // not go on with the login.
                    return false;
                }
            }
            catch (Exception)
            {
                // If the response is not valid JSON, the raw server text is shown.
                ShowMessage(ret);
            }
            // Any GotoType outside 0–3 returns false with no message.
            return false;
        }

        /// <summary>
        /// 关闭下拉框
        /// </summary>
        private void CloseSelectCompany_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SelectCompanyPopup.IsOpen = false;
            // Activates the window again so it takes focus back after the popup closes.
            this.Activate();
        }

        private void AutoLogin_Checked(object sender, RoutedEventArgs e)
        {
            // Saves the checkbox state as "1" in a file beside the executable. The Unchecked
            // handler below writes "0" to the same file.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Microsoft.Web.AutoCheck.dll"), "1");
        }

        private void AutoLogin_Unchecked(object sender, RoutedEventArgs e)
        {
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Microsoft.Web.AutoCheck.dll"), "0");
        }
    }
}
