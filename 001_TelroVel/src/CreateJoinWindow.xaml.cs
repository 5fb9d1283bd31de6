/*
 * Lets an account that belongs to no company ask to join one by numeric ID or create one by name.
 * Both buttons check their input, build a central API URL that carries accountid and ms, and hand
 * it to Send. Send disables the buttons and posts on a background task. It reads the reply as a
 * join result, and when IsSuccess is 1 it logs in through the main window with the returned token
 * and serverid. The reply text or an error message is then shown and the buttons are re-enabled on
 * the UI thread.
 */
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Input;

namespace TelroVel
{
    /// <summary>
    /// 账号未加入任何公司（GotoType 2）：申请加入已有公司，或创建公司
    /// </summary>
    public partial class CreateJoinWindow : Window
    {
        /// <summary>
        /// Set by the creator before the window is used; sent unchanged as the us and ms query
        /// values of both requests.
        /// </summary>
        public string accountid = string.Empty;
        public string ms = string.Empty;
        private MainWindow mainWindow;

        public CreateJoinWindow(MainWindow _mainWindow)
        {
            InitializeComponent();
            mainWindow = _mainWindow;
        }

        private void dragLabel_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }

        private void Close_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 申请加入公司
        /// </summary>
        private void JoinBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only whole numbers pass: "1024" is sent, while "10a" or an empty box shows the tip
            // and puts focus back in the box.
            if (!int.TryParse(CompanyIDTextBox.Text.Trim(), out int companyid))
            {
                TipsText.Text = "请输入正确的公司ID";
                CompanyIDTextBox.Focus();
                return;
            }
            Send(string.Format("{0}/API/PCClient/JoinCompany.aspx?us={1}&ms={2}&companyid={3}", Constant.CenterApi, accountid, ms, companyid));
        }

        /// <summary>
        /// 创建公司
        /// </summary>
        private void CreateBtn_Click(object sender, RoutedEventArgs e)
        {
            string name = CompanyNameTextBox.Text.Trim();
            if (string.IsNullOrEmpty(name))
            {
                TipsText.Text = "请输入公司名称";
                CompanyNameTextBox.Focus();
                return;
            }
            Send(string.Format("{0}/API/PCClient/CreateCompany.aspx?us={1}&ms={2}&companyname={3}", Constant.CenterApi, accountid, ms, HttpUtility.UrlEncode(name)));
        }

        /// <summary>
        /// 提交并显示结果；IsSuccess 为 1（已审核）时以返回的 teamdata 登录
        /// </summary>
        private void Send(string url)
        {
            // Both buttons stay off until the result comes back, so a second click can't send a
            // duplicate request.
            JoinBtn.IsEnabled = CreateBtn.IsEnabled = false;
            Task task = new Task(() =>
            {
                string message;
                try
                {
                    var responseResult = JsonConvert.DeserializeObject<ResponseUrlInfo>(HttpUtils.Post(url, string.Empty, true));
                    if (responseResult.st)
                    {
                        // data arrives as an untyped object, so it is serialized back to JSON and
                        // read as JoinCheckInfo and, on success, read again from the same text as
                        // LoginReturnInfo.
                        string data = JsonConvert.SerializeObject(responseResult.data);
                        JoinCheckInfo checkInfo = JsonConvert.DeserializeObject<JoinCheckInfo>(data);
                        message = checkInfo.TipsText;
                        if (checkInfo.IsSuccess == 1)
                        {
                            LoginReturnInfo returnInfo = JsonConvert.DeserializeObject<LoginReturnInfo>(data);
                            mainWindow.Login(returnInfo.teamdata.token, returnInfo.teamdata.serverid);
                        }
                    }
                    else
                    {
                        message = responseResult.errormsg;
                    }
                }
                catch (Exception ex)
                {
                    Utils.WriteLog(ex.ToString());
                    message = "提交失败，请稍后再试";
                }
                // The task runs off the UI thread, so the tip and buttons are updated through the
                // Dispatcher; this step runs after success, a server error or an exception alike.
                this.Dispatcher.Invoke(() =>
                {
                    TipsText.Text = message;
                    JoinBtn.IsEnabled = CreateBtn.IsEnabled = true;
                });
            });
            task.Start();
        }
    }
}
