/*
 * Dialog that asks the server to add a folder under a parent folder. The caller sets
 * ParentFolderID, viewType and Path before showing it, and Path is only displayed. Confirm posts
 * the parent id, view type and name on a worker thread. It then shows the server's error or a
 * success message through the main window, and on success closes with DialogResult true.
 */
using HandyControl.Data;
using BrariTia.Base;
using BrariTia.Entity;
using Newtonsoft.Json;
using NPOI.Util;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace BrariTia.SubWin.Upload
{
    /// <summary>
    /// AddFolderWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AddFolderWindow : Window
    {
        public int ParentFolderID = 0;
        public int viewType = 0;
        public string Path = string.Empty;

        public AddFolderWindow()
        {
            this.Icon = BitmapFrame.Create(new Uri("pack://application:,,,/images/app-icon.ico", UriKind.RelativeOrAbsolute));
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult requires the window to have been opened with ShowDialog.
            this.DialogResult = false;
            base.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FolderPath.Text = Path;
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            // The name is read here on the UI thread, because the worker below cannot touch the
            // TextBox.
            string fName = FolderName.Text;
            if(string.IsNullOrEmpty(fName))
            {
                Base.ShowWindow.MainWindow.scriptCallbackManager.ShowErrorInfo("请输入文件夹名称", 3000);
                return;
            }

            Task.Run(() =>
            {
                // A failed request or an empty reply is shown; the dialog stays open.
                try
                {
                    // The user id goes in the query string, and the folder fields go in the POST
                    // body.
                    string dlUrl = $"{Constant.Web2Url}/Api/NewClient/NetDisk/AddFolder.aspx?uids={Base.ShowWindow.MainWindow.userIdSec}";

                    Dictionary<string, string> paramObj = new Dictionary<string, string>();
                    paramObj.Add("folderID", ParentFolderID.ToString());
                    paramObj.Add("viewType", viewType.ToString());
                    paramObj.Add("fName", fName);

                    ResponseUrlInfo resp = JsonConvert.DeserializeObject<ResponseUrlInfo>(Utils.Post(dlUrl, paramObj));
                    if(!resp.st)
                    {
                        // UI calls are marshalled back through the Dispatcher because this code
                        // runs on a pool thread.
                        this.Dispatcher.Invoke(() =>
                        {
                            Base.ShowWindow.MainWindow.scriptCallbackManager.ShowErrorInfo(resp.errormsg, 3000);
                        });
                        return;
                    }

                    this.Dispatcher.Invoke(() =>
                    {
                        Base.ShowWindow.MainWindow.scriptCallbackManager.ShowSuccessInfo("保存成功", 3000);
                        // Only a reply with st true closes the dialog, and it closes with
                        // DialogResult true.
                        this.DialogResult = true;
                        base.Close();
                    });
                }
                catch (Exception ex)
                {
                    this.Dispatcher.Invoke(() =>
                    {
                        Base.ShowWindow.MainWindow.scriptCallbackManager.ShowErrorInfo(ex.Message, 3000);
                    });
                }
            });
        }
    }
}
