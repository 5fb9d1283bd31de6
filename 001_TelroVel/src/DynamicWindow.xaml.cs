/*
 * Runs a login window that signs a user in with a dynamic password sent to their bound mobile
 * phone, and lets an unbound user bind a phone first. On load it asks the server whether the user
 * has a bound phone; if not, login is disabled and the binding popup is prefilled. Sending a code
 * needs the verification panel to report success first, then the send request is posted and a
 * 60-second background countdown blocks resends. Login posts the code with device details and
 * hands the returned token and server id to MainWindow. The binding popup follows the same verify,
 * send and countdown pattern with its own flag.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace TelroVel
{
    /// <summary>
    /// DynamicWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DynamicWindow : Window
    {
        /// <summary>
        /// Sent as sUserID or userid in every request this window makes.
        /// </summary>
        public int userid = 0;
        private MainWindow mainWindow;
        private string mobile;
        private bool isbindmobilephone;
        private string version;
        /// <summary>
        /// Written by the countdown worker thread and read by VerifyButton_Click on the UI thread;
        /// true while a resend is blocked.
        /// </summary>
        private bool isCountDown;
        /// <summary>
        /// Set as soon as the verification panel reports success, before the send request's outcome
        /// is known; LoginBtn_Click will not submit until it is true.
        /// </summary>
        private bool isSendCode;

        /// <summary>
        /// Same role as isCountDown, but for the binding popup's countdown, so the two timers do
        /// not block each other.
        /// </summary>
        private bool isBindCountDown;

        public DynamicWindow(MainWindow _mainWindow, int _userid)
        {
            InitializeComponent();
            mainWindow = _mainWindow;
            userid = _userid;
            version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            version = version.Substring(0, version.Length - 2);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs synchronously on the UI thread, so the window waits for the server reply before
            // it becomes usable.
            GetData();
        }

        private void dragLabel_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        /// <summary>
        /// Reads d.mobilephone and d.isbindmobilephone from the reply; only the string "1" counts
        /// as bound, and any other value locks the login controls and shows the binding tip.
        /// </summary>
        private void GetData()
        {
            var url = Constant.WebUrl + "/Users/DynamicPasswordAjax.aspx/GetDynamicPasswordData";
            var obj = new { sUserID = userid };
            var requestJson = JsonConvert.SerializeObject(obj);
            var json = HttpUtils.Post(url, requestJson, false);
            var jObject = JsonConvert.DeserializeObject<JObject>(json);
            mobile = jObject["d"]["mobilephone"].ToString();
            isbindmobilephone = jObject["d"]["isbindmobilephone"].ToString() == "1";
            if (!isbindmobilephone)
            {
                DynamicCodeTextBox.IsEnabled = false;
                RememberCheckBox.IsEnabled = false;
                Tips.Visibility = Visibility.Visible;
                LoginBtn.IsEnabled = false;

                MobileTextBox.Text = mobile;
                // Clears the placeholder's text rather than its visibility, so the hint stays
                // blank even if the user later empties the box.
                MobilePlaceholder.Text = string.Empty;
            }
        }

        private void DynamicCodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            DynamicCodePlaceholder.Visibility = string.IsNullOrEmpty(DynamicCodeTextBox.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void DynamicCodeTextBox_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Passes nulls because LoginBtn_Click never reads its sender or event arguments.
                LoginBtn_Click(null, null);
            }
        }

        /// <summary>
        /// Returns without action while a countdown runs; otherwise it only shows the verification
        /// panel, whose ResultChanged event performs the actual send.
        /// </summary>
        private void VerifyButton_Click(object sender, RoutedEventArgs e)
        {
            if (isCountDown)
            {
                return;
            }
            if (!isbindmobilephone)
            {
                ShowMessage("请先绑定手机号");
                return;
            }
            VerifyContent.Visibility = Visibility.Visible;
        }

        private void Verify_ResultChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // The verification panel passes its pass or fail outcome as a boolean in
            // OriginalSource.
            if ((bool)e.OriginalSource)
            {
                isSendCode = true;
                var url = Constant.WebUrl + "/Users/DynamicPasswordAjax.aspx/SendDynamicPassword";
                var obj = new { sUserID = userid };
                var requestJson = JsonConvert.SerializeObject(obj);
                var json = HttpUtils.Post(url, requestJson, false);
                var jObject = JsonConvert.DeserializeObject<JObject>(json);
                // d.state decides success and d.result holds the server's message, which is shown
                // in both cases.
                var result = (bool)jObject["d"]["state"];
                var msg = jObject["d"]["result"].ToString();
                if (result)
                {
                    ShowMessage(msg);
                    VerifyContent.Visibility = Visibility.Collapsed;
                    // The panel is hidden and the resend countdown starts only when the server
                    // reports the code as sent.
                    CountDown();
                }
                else
                {
                    ShowMessage(msg);
                }
            }
            else
            {
                ShowMessage("验证码不匹配");
            }
        }

        /// <summary>
        /// Counts down on a BackgroundWorker so the one-second sleeps do not freeze the window;
        /// each label update goes through Dispatcher.Invoke because the worker thread may not touch
        /// VerifyButton directly.
        /// </summary>
        private void CountDown()
        {
            var bg = new System.ComponentModel.BackgroundWorker();

            bg.DoWork += new System.ComponentModel.DoWorkEventHandler((o, args) =>
            {
                isCountDown = true;
                var count = 60;
                while (count > 0)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        VerifyButton.Content = string.Format("{0} 秒后重试", count);
                    }));
                    // Decrements after the label update, so the button shows 60 through 1 before
                    // being restored.
                    count -= 1;
                    System.Threading.Thread.Sleep(1000);
                }
                Dispatcher.Invoke(new Action(() =>
                {
                    VerifyButton.Content = "点击进行验证";
                }));
                isCountDown = false;
            });
            bg.RunWorkerAsync();
        }

        private void LoginBtn_Click(object sender, RoutedEventArgs e)
        {
            // Checks the typed code first, then that a send was triggered, so the server is only
            // called with both in place.
            if (string.IsNullOrEmpty(DynamicCodeTextBox.Text))
            {
                ShowMessage("请输入您手机收到的动态口令");
                return;
            }
            if (!isSendCode)
            {
                ShowMessage("验证未通过，请重试");
                return;
            }
            var url = Constant.WebUrl + "/Users/DynamicPasswordAjax.aspx/DynamicPasswordLoginNewClient";
            var obj = new
            {
                sDynamicPwd = DynamicCodeTextBox.Text,
                isRemember = RememberCheckBox.IsChecked.GetValueOrDefault(),
                sLoginType = 1,
                sMacAddr = Utils.GetDeviceID(),
                sHost = System.Net.Dns.GetHostEntry("localhost").HostName,
                sVersionName = version,
                sVersionCode = version.Replace(".", ""),
                sSystemVersion = Utils.GetOperatingSystem(),
                sUserID = userid
            };
            // sLoginType is fixed at 1, and sHost comes from a DNS lookup of "localhost" on this
            // machine.
            var requestJson = JsonConvert.SerializeObject(obj);
            var json = HttpUtils.Post(url, requestJson, false);
            var jObject = JsonConvert.DeserializeObject<JObject>(json);
            var result = jObject["d"]["result"].ToString();
            // A non-empty d.result is an error to show; an empty one means success, with d.token
            // and d.serverid present.
            if (!string.IsNullOrEmpty(result))
            {
                ShowMessage(result);
            }
            else
            {
                var token = jObject["d"]["token"].ToString();
                var serverId = jObject["d"]["serverid"].ToString();
                // The main window takes over the session before this window closes; closing then
                // fires Window_Closed, which hides the main window's loading overlay.
                mainWindow.Login(token, serverId);
                this.Close();
            }
        }

        private void BackBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        private void BindMobile_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BindMobilePopup.IsOpen = true;
        }
        private void CloseBindMobile_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            BindMobilePopup.IsOpen = false;
            // Brings focus back to this window once the popup is closed.
            this.Activate();
        }
        private void MobileTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            MobilePlaceholder.Visibility = string.IsNullOrEmpty(MobileTextBox.Text) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void MobileTextBox_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the mobile box submits the bind form, the same as the bind button.
                BindBtn_Click(null, null);
            }
        }
        private void CodeTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            CodePlaceholder.Visibility = string.IsNullOrEmpty(CodeTextBox.Text) ? Visibility.Visible : Visibility.Collapsed;
        }
        private void CodeTextBox_PreviewKeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter in the code box also submits the bind form.
                BindBtn_Click(null, null);
            }
        }

        /// <summary>
        /// Mirrors VerifyButton_Click but also requires a mobile number that Utils.IsMobilePhone
        /// accepts before showing the binding verification panel.
        /// </summary>
        private void BindVerifyButton_Click(object sender, RoutedEventArgs e)
        {
            if (isBindCountDown)
            {
                return;
            }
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
            BindVerifyContent.Visibility = Visibility.Visible;
        }

        private void BindVerify_ResultChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            if ((bool)e.OriginalSource)
            {
                // Checks the number again because it can be edited after the panel was opened.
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
                var url = Constant.WebUrl + "/App/UserCenter/Config/bindMobilePhoneValidateAjax.aspx/SendBindMobilePhoneCode";
                var obj = new { mobilephone = MobileTextBox.Text, token = "", userid = userid };
                var requestJson = JsonConvert.SerializeObject(obj);
                var json = HttpUtils.Post(url, requestJson, false);
                var jObject = JsonConvert.DeserializeObject<JObject>(json);
                var result = (bool)jObject["d"]["state"];
                var msg = jObject["d"]["result"].ToString();
                var tips = msg;
                // Maps the two known failure codes to readable text; any other server message is
                // shown unchanged.
                switch (tips)
                {
                    case "error-phone":
                        tips = "您输入的手机号不是有效的中国大陆手机号，无法发送！";
                        break;
                    case "failure":
                        tips = "发送失败，请重试";
                        break;
                    default:
                        break;
                }
                if (result)
                {
                    // On success d.result holds the phone's trailing digits, which are put into
                    // the message, so the mapped text is not used.
                    tips = "验证码发送到尾号为" + msg + "的手机上！";
                    ShowMessage(tips);
                    BindVerifyContent.Visibility = Visibility.Collapsed;
                    BindCountDown();
                }
                else
                {
                    ShowMessage(tips);
                }
            }
            else
            {
                ShowMessage("验证码不匹配");
            }
        }
        /// <summary>
        /// Same one-second, 60-step countdown as CountDown, driving BindVerifyButton and
        /// isBindCountDown instead.
        /// </summary>
        private void BindCountDown()
        {
            var bg = new System.ComponentModel.BackgroundWorker();

            bg.DoWork += new System.ComponentModel.DoWorkEventHandler((o, args) =>
            {
                isBindCountDown = true;
                var count = 60;
                while (count > 0)
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        BindVerifyButton.Content = string.Format("{0} 秒后重试", count);
                    }));
                    count -= 1;
                    System.Threading.Thread.Sleep(1000);
                }
                Dispatcher.Invoke(new Action(() =>
                {
                    BindVerifyButton.Content = "点击进行验证";
                }));
                isBindCountDown = false;
            });
            bg.RunWorkerAsync();
        }

        /// <summary>
        /// Checks both fields locally, then posts the number and code; this is the only request
        /// here wrapped in a try block.
        /// </summary>
        private void BindBtn_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(MobileTextBox.Text))
            {
                ShowMessage("请输入手机号！");
                return;
            }
            if (string.IsNullOrEmpty(CodeTextBox.Text))
            {
                ShowMessage("请输入验证码！");
                return;
            }
            try
            {
                var url = Constant.WebUrl + "/Users/DynamicPasswordAjax.aspx/BindMobilePhone";
                var obj = new { mobilephone = MobileTextBox.Text, code = CodeTextBox.Text, userid = userid };
                var requestJson = JsonConvert.SerializeObject(obj);
                var json = HttpUtils.Post(url, requestJson, false);
                var jObject = JsonConvert.DeserializeObject<JObject>(json);
                var msg = jObject["d"]["result"].ToString();
                // Only the exact string "success" counts as bound; any other text is shown as the
                // error.
                if (msg == "success")
                {
                    // Closes the popup first, so the following ShowMessage falls back to a
                    // MessageBox instead of the popup's error line.
                    CloseBindMobile_PreviewMouseLeftButtonUp(null, null);
                    ShowMessage("绑定成功");
                    // Passes this window and the user id to the main window, so it can reload the
                    // login flow now that a phone is bound.
                    mainWindow.ReShowDynamicWindow(this, userid);
                }
                else
                {
                    ShowMessage(msg);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the request or in parsing the reply is shown as the full
                // exception text.
                ShowMessage(ex.ToString());
            }
        }
        private void BindCloseBtn_Click(object sender, RoutedEventArgs e)
        {
            CloseBindMobile_PreviewMouseLeftButtonUp(null, null);
        }

        /// <summary>
        /// Can be called from any thread because the work is marshalled through Dispatcher.Invoke.
        /// While the binding popup is open the text goes to its inline error line; otherwise a
        /// MessageBox owned by this window is shown.
        /// </summary>
        private void ShowMessage(string message)
        {
            Dispatcher.Invoke(new Action(() =>
            {
                if (BindMobilePopup.IsOpen)
                {
                    BindMobileError.Text = message;
                    // Clears the error line after 3 seconds, unless a newer message has replaced it.
                    var task = new System.Threading.Tasks.Task(new Action(() =>
                    {
                        System.Threading.Thread.Sleep(3000);
                        Dispatcher.Invoke(new Action(() =>
                        {
                            if (BindMobileError.Text == message)
                                BindMobileError.Text = string.Empty;
                        }));
                    }));
                    task.Start();
                }
                else
                {
                    MessageBox.Show(this, message);
                }
            }));
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Hides the main window's loading overlay whenever this window closes, whether by
            // login, the back button or closing it directly.
            mainWindow.LoadingContent.Visibility = Visibility.Collapsed;
        }
    }
}
